namespace Ixviro.Core
{
    #region Using Directives.

    using System;

    #endregion

    /// <summary>
    /// Exceptions extensions.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Gets the base exception message.
        /// </summary>
        /// <param name="ex">The programmatically instance of the exception.</param>
        public static string GetBaseExceptionMessage( this Exception ex )
        {
            // GetBaseException walks to the innermost exception, so the message is from the root
            // cause.
            if( ex != null ) return ex.GetBaseException().Message;
            return null;
        }


        /// <summary>
        /// Checks whether an exception contains another exception type in its inner exception or not.
        /// </summary>
        /// <typeparam name="T">Type of inner exception to compare - T</typeparam>
        /// <param name="ex">An instance of exception.</param>
        /// <param name="isTypeSensitive">Whether the control should include the type parameter contained exception type within exception type T.</param>
        /// <returns>If any matches returns the inner exception T else returns null.</returns>
        public static T IsOrContainsExceptionType<T>( this Exception ex, bool isTypeSensitive ) where T : Exception
        {
            T item = null;
            if( ex != null )
            {
                // With isTypeSensitive false, any instance of T or a subclass matches at once;
                // with true, only an exact type match counts.
                item = isTypeSensitive ? null : ex as T;
                if( item == null )
                {
                    // Types are compared by full name, which treats same-named types from
                    // different assemblies as equal.
                    if( ex.GetType().FullName == typeof( T ).FullName )
                    {
                        item = ex as T;
                    }
                    else if( ex.InnerException != null )
                    {
                        // Recurses through the InnerException chain only; exceptions in an
                        // AggregateException's InnerExceptions other than the first are not
                        // searched.
                        return ex.InnerException.IsOrContainsExceptionType<T>( isTypeSensitive );
                    }
                }
                return item;
            }

            return item;
        }


        /// <summary>
        /// Adds or changes exception's data with given key name and value.
        /// </summary>
        /// <param name="exception">Exception instance.</param>
        /// <param name="key">Key name.</param>
        /// <param name="value">Key value.</param>
        public static void SetData( this Exception exception, string key, object value )
        {
            if( exception != null )
            {
                // A null or empty key is ignored silently, and a null exception does nothing.
                if( string.IsNullOrEmpty( key ) == false )
                {
                    // The indexer overwrites an existing key; Add alone would throw on a duplicate
                    // key.
                    if( exception.Data.Contains( key ) )
                    {
                        exception.Data[key] = value;
                    }
                    else
                    {
                        exception.Data.Add( key, value );
                    }
                }
            }
        }
    }
}

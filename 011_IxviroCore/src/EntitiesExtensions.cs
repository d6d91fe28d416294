namespace Ixviro.Core
{
    #region Using Directives

    #region System

    using System;
    using System.Collections.Generic;
    using System.Data.Objects;
    using System.Linq;
    using System.Linq.Expressions;

    #endregion

    #endregion

    /// <summary>
    /// Provides extensions for Entity Framework.
    /// </summary>
    public static class EntitiesExtensions
    {
        /// <summary>
        /// Inclusions a collection of values to <see cref="System.Func{T, TResult}"/>
        /// </summary>
        /// <typeparam name="TEntity">Entity type.</typeparam>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="query">Entity Container query type.</param>
        /// <param name="selector">Selector element.</param>
        /// <param name="collection">Inclusion collection element.</param>
        public static IQueryable<TEntity> WhereIn<TEntity, TValue>(this ObjectQuery<TEntity> query, Expression<Func<TEntity, TValue>> selector, IEnumerable<TValue> collection)
        {
            if (selector == null) throw new ArgumentNullException("selector");
            if (collection == null) throw new ArgumentNullException("collection");
            // An empty collection returns the query unfiltered, so it matches every row rather
            // than none.
            if (!collection.Any()) return query;
            ParameterExpression parameterExpression = selector.Parameters.Single();
            // Builds "selector == v1 | selector == v2 | ..." with one equality per value;
            // duplicate values only add redundant terms, and a large collection yields a long
            // expression tree.
            Expression parameterExpressionOrValue = collection.Select(currentCollectionElement => (Expression) Expression.Equal(selector.Body, Expression.Constant(currentCollectionElement, typeof(TValue)))).Aggregate((systemExpressionLeft, systemExpressionRight) => Expression.Or(systemExpressionLeft, systemExpressionRight));
            // Reuses the selector's own parameter so the selector body stays bound inside the new
            // lambda.
            Expression<Func<TEntity, bool>> queryLambdaExpressions = Expression.Lambda<Func<TEntity, bool>>(parameterExpressionOrValue, parameterExpression);
            return query.Where(queryLambdaExpressions);
        }
    }
}

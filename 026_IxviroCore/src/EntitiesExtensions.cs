/*
 * Adds a WhereIn filter to ObjectQuery sources by building a predicate expression that is true
 * when the selected member equals any value in a list.
 */
namespace Ixviro.Core {
    using System;
    using System.Collections.Generic;
    using System.Data.Objects;
    using System.Linq;
    using System.Linq.Expressions;
    
    public static class EntitiesExtensions {
        
        public static IQueryable<TEntity> WhereIn<TEntity, TValue>(this ObjectQuery<TEntity> query, Expression<Func<TEntity, TValue>> selector, IEnumerable<TValue> collection) {
            if ((selector == null)) {
                throw new ArgumentNullException(@"selector");
            }
            if ((collection == null)) {
                throw new ArgumentNullException(@"collection");
            }
            ParameterExpression p = selector.Parameters.Single();
            // An empty list returns the query unfiltered, not an empty result.
            if (!collection.Any()) {
                return query;
            }
            // For values 1, 2, 3 and selector e => e.Id, the body becomes (e.Id == 1) Or (e.Id ==
            // 2) Or (e.Id == 3). Reusing the selector's own parameter keeps the new lambda bound
            // to it.
            var equals = collection.Select(v => (Expression) Expression.Equal(selector.Body, Expression.Constant(v, typeof(TValue))));
            var body = equals.Aggregate<Expression>(Expression.Or);
            return query.Where(Expression.Lambda<Func<TEntity, bool>>(body, p));
        }
    }
}

/*
 * Builds LINQ expression trees that filter an entity type by one named property.
 * CreateOperationExpression checks each filter value with IsCompatibleType and turns it into a
 * typed constant. It applies CheckType for string-only operations and ORs one comparison per value
 * into a single boolean body. The other two methods return a complete lambda for one string value
 * on a string property.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Jalsavo.SeltaVex.Helpers;

public static class ExpressionHelper
{
    /// <summary>
    /// Expression.Property matches the name case-sensitively and throws if TEntity lacks it. The
    /// result is a boolean body over a parameter named m, not a lambda, and an empty filterValues
    /// array returns null.
    /// </summary>
    public static Expression CreateOperationExpression<TEntity>(string propertyName, ExpressionStringOperations operation, params object?[] filterValues)
    {
        var parameter = Expression.Parameter(typeof(TEntity), "m");
        
        var property = Expression.Property(parameter, propertyName);

        Expression? predicate = null;
        Type? propertyType = property.Type;

        foreach (object? filterValue in filterValues)
        {
            Type? filterValueType = filterValue?.GetType();

            // A null value passes only for reference-type properties such as string, and there is
            // no numeric widening, so an int value against a long property is rejected.
            if (!IsCompatibleType(propertyType, filterValueType))
            {
                throw new InvalidOperationException($"The filter value type '{filterValueType}' is not compatible with property type '{propertyType}'.");
            }

            // Convert the filter value to the property type if needed
            var targetType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            // Convert.ChangeType cannot produce a Nullable<T>, so conversion targets the
            // underlying type, and enums go through Enum.ToObject, e.g. int 2 on a Status?
            // property becomes the Status member with value 2. Typing the constant as propertyType
            // gives both sides the same type, which the binary expression factories require.
            var constant = Expression.Constant(filterValue == null ? null : targetType.IsEnum ? Enum.ToObject(targetType, filterValue) : Convert.ChangeType(filterValue, targetType), propertyType);

            if (operation is ExpressionStringOperations.StartsWith or ExpressionStringOperations.NotStartsWith
                or ExpressionStringOperations.EndsWith or ExpressionStringOperations.NotEndsWith
                or ExpressionStringOperations.Contains or ExpressionStringOperations.NotContains)
            {
                // String-only operations fail here before any method lookup, so the GetMethod
                // calls below only run on string.
                CheckType<string>(property);
            }

            Expression current = operation switch
            {
                ExpressionStringOperations.LessThan => Expression.LessThan(property, constant),
                ExpressionStringOperations.LessThanOrEqual => Expression.LessThanOrEqual(property, constant),
                ExpressionStringOperations.Equals => Expression.Equal(property, constant),
                ExpressionStringOperations.NotEquals => Expression.NotEqual(property, constant),
                ExpressionStringOperations.GreaterThan => Expression.GreaterThan(property, constant),
                ExpressionStringOperations.GreaterThanOrEqual => Expression.GreaterThanOrEqual(property, constant),
                ExpressionStringOperations.StartsWith => Expression.Call(property, propertyType.GetMethod("StartsWith", [propertyType])!, constant),
                ExpressionStringOperations.NotStartsWith => Expression.Not(Expression.Call(property, propertyType.GetMethod("StartsWith", [propertyType])!, constant)),
                ExpressionStringOperations.EndsWith => Expression.Call(property, propertyType.GetMethod("EndsWith", [propertyType])!, constant),
                ExpressionStringOperations.NotEndsWith => Expression.Not(Expression.Call(property, propertyType.GetMethod("EndsWith", [propertyType])!, constant)),
                ExpressionStringOperations.Contains => Expression.Call(property, propertyType.GetMethod("Contains", [propertyType])!, constant),
                ExpressionStringOperations.NotContains => Expression.Not(Expression.Call(property, propertyType.GetMethod("Contains", [propertyType])!, constant)),
                _ => throw new ArgumentException($"Unsupported operation: {operation}", nameof(operation))
            };

            // Every operation, negated ones included, is joined with OrElse, e.g. Equals with 1
            // and 2 on Id gives m.Id == 1 || m.Id == 2.
            predicate = predicate == null ? current : Expression.OrElse(predicate, current);
        }

        return predicate!;
    }

    private static void CheckType<T>(Expression expression)
    {
        if (expression.Type != typeof(T) && Nullable.GetUnderlyingType(expression.Type) != typeof(T))
        {
            throw new ArgumentException($"Expected property type {typeof(T)}, but found {expression.Type}");
        }
    }

    /// <summary>
    /// Accepts an exact match, a Nullable property whose underlying type equals the value type, or
    /// an enum or nullable-enum property whose integral type equals the value type, e.g. int 3 for
    /// an int-backed enum.
    /// </summary>
    private static bool IsCompatibleType(Type propertyType, Type? filterValueType)
    {
        if (propertyType == filterValueType)
        {
            return true;
        }

        if (Nullable.GetUnderlyingType(propertyType) == filterValueType && (filterValueType != null || !propertyType.IsValueType))
        {
            return true;
        }

        if (propertyType.IsEnum && Enum.GetUnderlyingType(propertyType) == filterValueType)
        {
            return true;
        }

        if (Nullable.GetUnderlyingType(propertyType)?.IsEnum == true && Enum.GetUnderlyingType(Nullable.GetUnderlyingType(propertyType)!) == filterValueType)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Supports only Contains, StartsWith and EndsWith, throws NotSupportedException for the rest,
    /// and returns a finished lambda with parameter entity.
    /// </summary>
    public static Expression<Func<TEntity, bool>> CreateStringOperationExpressionOld<TEntity>(string propertyName, string filterValue, ExpressionStringOperations operations)
    {
        var parameter = Expression.Parameter(typeof(TEntity), "entity");
        var property = Expression.Property(parameter, propertyName);

        if (property.Type != typeof(string))
        {
            throw new ArgumentException($"Property '{propertyName}' is not of type string.");
        }

        // Constant expression for the filter value
        var value = Expression.Constant(filterValue);

        MethodInfo method = operations switch
        {
            ExpressionStringOperations.Contains => typeof(string).GetMethod("Contains", [typeof(string)])!,
            ExpressionStringOperations.StartsWith => typeof(string).GetMethod("StartsWith", [typeof(string)])!,
            ExpressionStringOperations.EndsWith => typeof(string).GetMethod("EndsWith", [typeof(string)])!,
            _ => throw new NotSupportedException($"The string operation '{operations}' is not supported.")
        };

        var body = Expression.Call(property, method, value);
        var expression = Expression.Lambda<Func<TEntity, bool>>(body, parameter);
        return expression;
    }
    
    public static Expression<Func<TEntity, bool>> CreateContainsExpression<TEntity>(
        string propertyName, 
        string filterValue) 
    {
        var parameter = Expression.Parameter(typeof(TEntity), "m");
        var property = Expression.Property(parameter, propertyName);

        if (property.Type != typeof(string))
        {
            throw new ArgumentException($"Property '{propertyName}' is not of type string.");
        }

        // A null filterValue yields a constant typed object, which Expression.Call rejects for
        // string.Contains(string).
        var value = Expression.Constant(filterValue);
        var method = typeof(string).GetMethod("Contains", [typeof(string)])!;
        var body = Expression.Call(property, method, value);
        var expression = Expression.Lambda<Func<TEntity, bool>>(body, parameter);

        return expression;
    }
}

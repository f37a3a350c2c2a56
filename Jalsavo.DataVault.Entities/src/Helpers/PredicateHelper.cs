/*
 * Retargets a lambda written over TEntity into the same lambda over TDto, so a filter or selector
 * built for entities can run against DTOs. A visitor swaps the old parameter for a new one of type
 * TDto that keeps its name, and rebinds each member read directly off that parameter to the TDto
 * member with the same name.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Jalsavo.DataVault.Entities.Helpers
{
	public static class PredicateHelper
	{
		public static Expression<Func<TDto, bool>> ConvertBooleanExpression<TEntity, TDto>(
			Expression<Func<TEntity, bool>> expression)
		{
			var newParam = Expression.Parameter(typeof(TDto), expression.Parameters[0].Name);

			return Expression.Lambda<Func<TDto, bool>>(new ReplaceVisitor(expression.Parameters[0], newParam).Visit(expression.Body), newParam);
		}

		public static Expression<Func<TDto, object>> ConvertObjectExpression<TEntity, TDto>(
			Expression<Func<TEntity, object>> expression)
		{
			var newParam = Expression.Parameter(typeof(TDto), expression.Parameters[0].Name);

			return Expression.Lambda<Func<TDto, object>>(new ReplaceVisitor(expression.Parameters[0], newParam).Visit(expression.Body), newParam);
		}

		private class ReplaceVisitor
			: ExpressionVisitor
		{
			private ParameterExpression _oldParam;
			private ParameterExpression _newParam;

			public ReplaceVisitor(
				ParameterExpression oldParam,
				ParameterExpression newParam)
			{
				_oldParam = oldParam;
				_newParam = newParam;
			}

			protected override Expression VisitParameter(ParameterExpression node)
			{
				// Parameters other than the lambda's own, such as those of nested lambdas, are
				// left untouched.
				if (node != _oldParam)
				{
					return base.VisitParameter(node);
				}

				return _newParam;
			}
            protected override Expression VisitMember(MemberExpression node)
            {
                if (node.Expression != _oldParam)
                {
                    return base.VisitMember(node);
                }

                var target = base.Visit(node.Expression);

                // Matching is by name alone, e.g. e.Status becomes d.Status; TDto must have a
                // member with that name, or First throws.
                var props = _newParam.Type.GetMember(node.Member.Name);

                return Expression.MakeMemberAccess(target, props.First());
            }
		}
	}
}

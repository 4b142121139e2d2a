/*
 * Turns a condition object into a Queryable.Where filter on an IQueryable<T> by reflection.
 * BuildCondition accepts one IParameterCondition or a sequence of them; for each,
 * BuildExpressionList reads its public properties and passes those holding a ParameterValue<> or
 * ParameterValues<> to BuildExpression, which compares the same-named member of T with the stored
 * value. Comparisons from one condition object are joined with Expression.And, separate objects
 * with Expression.Or, and all share one ParameterExpression that becomes the lambda's parameter.
 * When nothing is built, the query comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fly.Common.Linq
{
    /// <summary>
    /// 将传入的条件参数对象解析成 linq 的Expression。
    /// </summary>    
    public static class ParameterBuilder
    {
        /// <summary>
        /// 根据传入的参数构建成 Linq 表达式。
        /// LambdaExpression:获取一个lambda表达式，该表达式描述特定的一段代码，其中可为此表达式指定参数或返回值。
        /// Expression:定义表达式目录并为这些表达式树创建工厂方法。
        /// ExpressionType:描述节点类型的枚举。
        /// </summary>
        public static System.Linq.IQueryable<T> BuildCondition<T>(this IQueryable<T> query, object condition)
        {
            // GetType on a null condition throws NullReferenceException, so callers must pass an
            // object.
            Type conditionType = condition.GetType();
            // 1.如果是单个参数集 IParameterCondition
            if (typeof(IParameterCondition).IsAssignableFrom(conditionType))
            {                
                // The same ParameterExpression must reach every comparison and the final lambda; a
                // node built on another parameter instance would not be bound by it.
                ParameterExpression pe = Expression.Parameter(typeof(T));

                List<Expression> expressions = BuildExpressionList(condition, conditionType, pe);

                // With no usable properties the And fold returns null and BuildWhereCondition
                // hands back the query unchanged.
                return BuildWhereCondition<T>(query, pe, BuildWhereAndExpression(expressions));
                
            }// 2.如果是一组参数集
            else if (typeof(IEnumerable<IParameterCondition>).IsAssignableFrom(conditionType))
            {
                ParameterExpression pe = Expression.Parameter(typeof(T));

                IEnumerator<IParameterCondition> conditions = ((IEnumerable<IParameterCondition>)condition).GetEnumerator();

                List<Expression> orExpressions = new List<Expression>();

                while (conditions.MoveNext())
                {
                    // The runtime type is passed, so the properties of each element's concrete
                    // class are read, not only the interface's.
                    List<Expression> expressions = BuildExpressionList(conditions.Current, conditions.Current.GetType(), pe);

                    Expression expression = BuildWhereAndExpression(expressions);
                    // An element yielding no comparisons is left out of the Or: for [{Age = 18},
                    // {}] the filter is just Age == 18, and if every element is empty the query is
                    // returned unchanged.
                    if(expression != null)
                        orExpressions.Add(expression);
                }

                // Example: {Age = 18, Name = "a"} and {Age = 30} give (Age == 18 And Name == "a")
                // Or (Age == 30).
                return BuildWhereCondition<T>(query, pe, BuildWhereOrExpression(orExpressions));
            }

            return query;
        }
        
        
        private static List<Expression> BuildExpressionList(object condition, Type conditionType, ParameterExpression pe)
        {
            List<Expression> expressions = new List<Expression>();

            // Each property's name becomes the member name on T, so condition classes must name
            // their properties after the entity's members.
            PropertyInfo[] properties = conditionType.GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo property = properties[i];

                object propertyValue = property.GetValue(condition, null);

                // 过滤空参数
                if (propertyValue == null)
                    continue;
                
                Type propertyValueType = propertyValue.GetType();

                // A property of a plain, non-generic type is no parameter value and is skipped.
                if (!propertyValueType.IsGenericType)
                    continue;
                if (propertyValueType.GetGenericTypeDefinition() == typeof(ParameterValues<>)) // ParameterValues<>
                {                   
                    GetMultiParameterExpression(
                        pe, 
                        expressions, 
                        property, 
                        propertyValue,
                        propertyValueType);                   
                }
                else if (propertyValueType.GetGenericTypeDefinition() == typeof(ParameterValue<>)) // ParameterValue<>
                {                    
                    GetSingleParameterExpression(
                        pe, 
                        expressions, 
                        property, 
                        propertyValue,
                        propertyValueType);
                }

            }

            return expressions;
        }
        
        private static void GetMultiParameterExpression(ParameterExpression pe, List<Expression> expressions, PropertyInfo property, object value, Type valueType)
        {
            // Logic and Values are read by name because the type argument of ParameterValues<> is
            // not known here.
            LogicEnum logic = (LogicEnum)valueType.GetProperty("Logic").GetValue(value, null);

            // The cast holds through IEnumerable covariance since ParameterValue<T> implements
            // IParameterValue; Values must not be null, as GetEnumerator is called on it at once.
            IEnumerable<IParameterValue> parameterValues = (IEnumerable<IParameterValue>)valueType.GetProperty("Values").GetValue(value, null);

            var pvs = parameterValues.GetEnumerator();

            List<Expression> values = new List<Expression>();

            while (pvs.MoveNext())
            {
                // Every value is compared against the same property: for Age with Logic Or and
                // values 18 and 20, both Equal, the result is Age == 18 Or Age == 20.
                GetSingleParameterExpression(pe, values, property, pvs.Current, pvs.Current.GetType());
            }

            // An empty value list, or one whose values are all null, adds nothing for this property.
            if (values.Count == 0)
                return;

            switch (logic)
            {
                case LogicEnum.And:
                    expressions.Add(BuildWhereAndExpression(values));
                    break;
                case LogicEnum.Or:
                    expressions.Add(BuildWhereOrExpression(values));
                    break;
            }
        }

        private static void GetSingleParameterExpression(ParameterExpression pe, List<Expression> expressions, PropertyInfo property, object value, Type valueType)
        {
            // V comes out boxed, and a boxed Nullable<> with a value becomes its underlying type,
            // so a ParameterValue<int?> holding 5 yields an int and one holding null is skipped.
            object fieldValue = valueType.GetProperty("V").GetValue(value, null);

            OptEnum opt = (OptEnum)valueType.GetProperty("O").GetValue(value, null);

            if (fieldValue != null)
            {
                List<Expression> whereExpressions = BuildExpression(property.Name, fieldValue.GetType(), fieldValue, pe, opt);

                if(whereExpressions.Count > 0)
                {            
                    expressions.AddRange(whereExpressions);
                }

            }
        }

        private static IQueryable<T> BuildWhereCondition<T>(IQueryable<T> query, ParameterExpression pe, Expression whereExpressions)
        {
            if (whereExpressions != null)
            {
                Expression where = Expression.Lambda<Func<T, bool>>(whereExpressions, pe);
                // Calling Queryable.Where on query.Expression through query.Provider adds the
                // filter to the provider's expression tree rather than filtering in memory;
                // query.ElementType supplies Where's type argument.
                query = query.Provider.CreateQuery<T>(
                    Expression.Call(
                        typeof(Queryable),
                        "Where",
                        new Type[] { query.ElementType },
                        query.Expression, where));
            }

            return query;
        }

        /// <summary>
        /// Left fold: [a, b, c] gives (a And b) And c, one item is returned as is and an empty list
        /// gives null. Expression.And on bool operands evaluates both sides.
        /// </summary>
        private static Expression BuildWhereAndExpression(List<Expression> expressions)
        {
            Expression whereExpression = null;
            foreach (var expression in expressions)
            {
                if (whereExpression == null)
                {
                    whereExpression = expression;
                }
                else
                {
                    whereExpression = Expression.And(whereExpression, expression);
                }
            }

            return whereExpression;
        }

        /// <summary>
        /// Same fold with Expression.Or; an empty list gives null, which callers treat as no
        /// filter.
        /// </summary>
        private static Expression BuildWhereOrExpression(List<Expression> expressions)
        {
            Expression whereExpression = null;
            foreach (var expression in expressions)
            {
                if (whereExpression == null)
                {
                    whereExpression = expression;
                }
                else
                {
                    whereExpression = Expression.Or(whereExpression, expression);
                }
            }

            return whereExpression;
        }


        /// <summary>
        /// Returns a list holding at most one comparison of pe.fieldName against fieldValue.
        /// </summary>
        private static List<Expression> BuildExpression(string fieldName, Type fieldType, object fieldValue, ParameterExpression pe, OptEnum opt)
        {
            List<Expression> expressions = new List<Expression>();

            // Expression.PropertyOrField throws ArgumentException when T has no property or field
            // of that name.
            Expression property = Expression.PropertyOrField(pe, fieldName);

            // fieldType comes from the boxed value, so it is never Nullable<>, and a nullable
            // member of T differs from the constant's type.
            Expression constant = Expression.Constant(fieldValue, fieldType);

            Expression left = null;

            switch (opt)
            {
                // An int member with an int value gives a plain Equal; an int? member with an int
                // value gives Equal with liftToNull true and the method constant.Type.Name +
                // "Opt", here Int32Opt, whose (int?, int) parameters match the operands.
                case OptEnum.Equal:
                    // 2009-09-11 如果是相同类型时，就不考虑空值情况。
                    if(property.Type == constant.Type)
                        left = Expression.Equal(property, constant);
                    else if(constant.Type.IsValueType) // Nullable<T>
                        left = Expression.Equal(property, constant, true, typeof(OperatorHelper).GetMethod(constant.Type.Name + "Opt"));
                    expressions.Add(left);
                    break;
                case OptEnum.NotEqual:
                    // 2009-09-11 如果是相同类型时，就不考虑空值情况。
                    if (property.Type == constant.Type)
                        left = Expression.NotEqual(property, constant);
                    else if(constant.Type.IsValueType)
                        left = Expression.NotEqual(property, constant, true, typeof(OperatorHelper).GetMethod(constant.Type.Name + "Opt"));
                    expressions.Add(left);
                    break;
                // string defines no > operator for expression trees, so a string member always
                // takes the second branch with StringOpt; value types of matching type use the
                // built-in operator.
                case OptEnum.GreaterThan:
                    // 2009-09-11 如果 constant 是值类型再考虑空值形式，如果是引用类型就按需求添加。 
                    if(property.Type == constant.Type  && property.Type != typeof(string))// 如果两类相同，且不是引用类型，就直接使用本方法。
                        left = Expression.GreaterThan(property, constant);
                    else if (constant.Type.IsValueType || property.Type == typeof(string))
                        left = Expression.GreaterThan(property, constant, true, typeof(OperatorHelper).GetMethod(constant.Type.Name + "Opt"));
                    expressions.Add(left);
                    break;
                case OptEnum.LessThan:
                    if (property.Type == constant.Type && property.Type != typeof(string))// 如果两类相同，且不是引用类型，就直接使用本方法。                    
                        left = Expression.LessThan(property, constant);
                    else if (constant.Type.IsValueType || property.Type == typeof(string))
                        left = Expression.LessThan(property, constant, true, typeof(OperatorHelper).GetMethod(constant.Type.Name + "Opt"));
                    expressions.Add(left);
                    break;
                case OptEnum.GreaterThanOrEqual:
                    if (property.Type == constant.Type && property.Type != typeof(string))// 如果两类相同，且不是引用类型，就直接使用本方法。                    
                        left = Expression.GreaterThanOrEqual(property, constant);
                    else if (constant.Type.IsValueType || property.Type == typeof(string))
                        left = Expression.GreaterThanOrEqual(property, constant, true, typeof(OperatorHelper).GetMethod(constant.Type.Name + "Opt"));
                    expressions.Add(left);
                    break;
                case OptEnum.LessThanOrEqual:
                    if (property.Type == constant.Type && property.Type != typeof(string))// 如果两类相同，且不是引用类型，就直接使用本方法。                    
                        left = Expression.LessThanOrEqual(property, constant);
                    else if (constant.Type.IsValueType || property.Type == typeof(string))
                        left = Expression.LessThanOrEqual(property, constant, true, typeof(OperatorHelper).GetMethod(constant.Type.Name + "Opt"));
                    expressions.Add(left);
                    break;
                // Built only for string members, as member.Contains(value) via the
                // string.Contains(string) overload; on other member types the operator adds
                // nothing.
                case OptEnum.Like:
                    if (property.Type == typeof(string))
                    {
                        left = Expression.Call(property, fieldType.GetMethod("Contains", new Type[] { fieldType }), new Expression[] { constant });

                        expressions.Add(left);
                    }
                    break;
                case OptEnum.NotLike:
                    if (property.Type == typeof(string))
                    {
                        left = Expression.Not(Expression.Call(property, fieldType.GetMethod("Contains", new Type[] { fieldType }), new Expression[] { constant }));

                        expressions.Add(left);
                    }
                    break;
                // StartWith, EndWith and their negations follow the Like pattern with StartsWith
                // or EndsWith, again only for string members.
                case OptEnum.StartWith:
                    if (property.Type == typeof(string))
                    {
                        left = Expression.Call(property, fieldType.GetMethod("StartsWith", new Type[] { fieldType }), new Expression[] { constant });

                        expressions.Add(left);
                    }
                    break;
                case OptEnum.EndWith:
                    if (property.Type == typeof(string))
                    {
                        left = Expression.Call(property, fieldType.GetMethod("EndsWith", new Type[] { fieldType }), new Expression[] { constant });

                        expressions.Add(left);
                    }
                    break;
                case OptEnum.NotStartWith:
                    if (property.Type == typeof(string))
                    {
                        left = Expression.Not(Expression.Call(property, fieldType.GetMethod("StartsWith", new Type[] { fieldType }), new Expression[] { constant }));

                        expressions.Add(left);
                    }
                    break;
                case OptEnum.NotEndWith:
                    if (property.Type == typeof(string))
                    {
                        left = Expression.Not(Expression.Call(property, fieldType.GetMethod("EndsWith", new Type[] { fieldType }), new Expression[] { constant }));

                        expressions.Add(left);
                    }
                    break;
                // OptEnum values outside the listed cases, such as 8 or 9 cast from an integer,
                // add nothing.
                default:
                    break;
            }

            return expressions;
        }
    }
}

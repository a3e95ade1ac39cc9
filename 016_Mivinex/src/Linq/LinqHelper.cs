/*
 * Reflection helpers over lambda expressions that read the member a lambda body accesses, plus the
 * name of an entity type.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
namespace Mivinex.Linq
{
    /// <summary>
    /// Linq 表达式辅助类
    /// </summary>
    public class LinqHelper
    {
        // 获取某一个类的属性信息
        public static PropertyInfo GetPropery<T1, T>(Expression<Func<T1, T>> tm)
        {
            // Only a bare member access matches; a boxing conversion, as when T is object and the
            // property is a value type, yields null.
            var mem = tm.Body as MemberExpression;
            if (mem != null)
            {
                MemberInfo x = mem.Member;
                if (x.MemberType == MemberTypes.Property)
                    return (PropertyInfo)x;
            }
            return null;
        }
    }

    public class LinqHelper<TEntity>
    {
        /// <summary>
        /// 获取实体类型的名称
        /// </summary>
        public object GetEntityName()
        {
            return typeof(TEntity).Name;
        }
        // 获取实体中某一属性的名称
        public string GetEntityPropertyName<T2>(Expression<Func<TEntity, T2>> t1)
        {
            // Unlike GetPropery, a non-member body throws InvalidCastException here, and fields
            // are accepted as well as properties.
            return ((MemberExpression)t1.Body).Member.Name;
        }
    }
}

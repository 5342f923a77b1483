/*
 * Property attributes read by the data layer: DbKey marks the primary key, optionally with a
 * sequence name, and DbOnlyReadField marks columns left out of inserts and updates. The
 * parameterless DbKey leaves Description null and IsUseWithDescription false.
 */
using System;

namespace Fdb.Model
{
    /// <summary>
    /// 主键特性；Description为oracle序列名，IsUseWithDescription为true时由序列填充主键
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbKey : Attribute
    {
        public DbKey()
        {
        }

        public DbKey(string description, bool isUseWithDescription)
        {
            Description = description;
            IsUseWithDescription = isUseWithDescription;
        }

        public string Description { get; set; }

        public bool IsUseWithDescription { get; set; }
    }

    /// <summary>
    /// 只读字段特性，新增和修改时不写入
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbOnlyReadField : Attribute
    {
    }
}

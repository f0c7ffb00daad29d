/*
 * Attaches header text to a property; AttributeUsage allows it only on properties, and Name is
 * fixed once constructed.
 */
using System;

namespace Model
{
    /// <summary>
    /// 报表列的表头
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
        public PropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

/*
 * Declares an attribute holding one format string, set by its constructor and readable or
 * replaceable afterwards through Format.
 */
using System;

namespace Fdb
{
    /// <summary>
    /// ToSqlFormat 的摘要说明。
    /// </summary>
    public class ToSqlFormat : Attribute
    {
        public ToSqlFormat(string str)
        {
            _Format = str;
        }

        private string _Format;

        public string Format
        {
            set { _Format = value; }
            get { return _Format; }
        }
    }
}

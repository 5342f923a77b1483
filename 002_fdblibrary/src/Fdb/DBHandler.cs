/*
 * Maps instances of T onto a table named after T's type, leaving the provider-specific SQL to
 * derived classes that implement the abstract members. The shared helpers read T's public
 * properties through reflection and turn them into column/value maps, where-clauses with matching
 * parameter sets, and paged-query settings; Fetch(DataRow) goes the other way. Key and read-only
 * status come from Common, and a property holding its type's minimum value is treated as empty and
 * written as null. WriteToDb ties these together: FetchByKey looks the row up, then either Insert
 * runs or the stored row is merged with the entity's assigned properties and passed to Update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Fdb.Model;

namespace Fdb
{
    /// <summary>
    /// 数据库引擎基类，提供实体与数据表之间的通用操作。
    /// </summary>
    public abstract class DBHandler<T>
    {
        /// <summary>
        /// Filled by the constructor from Common.GetFirstDbKeyField&lt;T&gt;(); FetchByKey looks up
        /// its own key property again instead of reading this field.
        /// </summary>
        public PropertyInfo _KeyProperty;
        public DatabaseType _DatabaseType;
        public string connectionString;
        /// <summary>
        /// Null unless the two-argument constructor supplied a transaction.
        /// </summary>
        public DbTransaction _DbTransaction;
        /// <summary>
        /// Overwritten by the constructor with T's simple type name, which InitPagedQuery copies
        /// into PagedQuery.TableName.
        /// </summary>
        public string _TableName = string.Empty;

        /// <summary>
        /// Provider-specific operations each concrete handler implements; WriteToDb, FetchByKey and
        /// GetDataRow in this class reach the database only through Insert, Update, Fetch and
        /// GetDataTable.
        /// </summary>
        public abstract List<TableClass> GetDbTableList(string dbname);
        public abstract List<FieldClass> GetTblFieldList(string dbname, string tblname);
        public abstract ExecuteResult TestConnection();
        public abstract DataTable GetDataTable(string sql);
        public abstract DataTable GetDataTable(string sql, NHashtable ht);
        public abstract ExecuteResult ExecuteSQLWithResult(string sql);
        public abstract ExecuteResult ExecuteSQLWithConn(string conn, string sql);
        public abstract ExecuteResult ExecuteSQLWithResult(string sql, NHashtable ht);
        public abstract object GetDataObject(string sql);
        public abstract object GetDataObject(string sql, NHashtable ht);
        public abstract DataTable GetDataTable(PagedQuery pagedQuery);
        public abstract int GetCount(PagedQuery pagedQuery);
        public abstract ExecuteResult Insert(string tableName, NHashtable ht);
        public abstract ExecuteResult Insert(T t);
        public abstract ExecuteResult Update(string tableName, NHashtable ht, string where);
        public abstract ExecuteResult Update(T t);
        public abstract ExecuteResult Delete(long id);
        public abstract ExecuteResult Delete(Guid guid);
        public abstract ExecuteResult Delete(T t);
        public abstract T Fetch(long id);
        public abstract T Fetch(Guid guid);
        public abstract T Fetch(string sql);
        public abstract T Fetch(string sql, NHashtable ht);
        public abstract T Fetch(T t);
        public abstract List<T> FetchList();
        public abstract List<T> FetchList(string sql);
        public abstract List<T> FetchList(string sql, NHashtable ht);
        public abstract List<T> FetchList(T t, string whereClause);
        public abstract List<T> FetchList(T t);
        public abstract List<T> FetchList(DataRow[] drs);
        public abstract List<T> FetchPageList(T t, PagedQuery pagedQuery);
        public abstract int FetchCount(T t, PagedQuery pagedQuery);
        public abstract int FetchCount(T t);

        /// <summary>
        /// Table name and key lookup depend only on T, so every handler for the same entity type
        /// starts with the same values.
        /// </summary>
        public DBHandler(DatabaseType databaseType)
        {
            _TableName = typeof(T).Name;
            _KeyProperty = Common.GetFirstDbKeyField<T>();
            _DatabaseType = databaseType;
        }

        /// <summary>
        /// Runs the single-argument constructor first, then keeps the transaction for derived
        /// classes.
        /// </summary>
        public DBHandler(DatabaseType databaseType, DbTransaction dbTransaction)
            : this(databaseType)
        {
            _DbTransaction = dbTransaction;
        }

        /// <summary>
        /// 判断属性值是否为表示“空”的最小值。
        /// </summary>
        private static bool IsEmptyValue(string typeName, object value)
        {
            // typeName is the lowercased full type name, so substring tests also match nullable
            // wrappers and longs: "system.nullable`1[system.int32]" and "system.int64" both
            // contain "int". Example: an int holding int.MinValue (-2147483648) equals it after
            // widening to decimal and returns true, 0 returns false; for a long only -2147483648
            // counts, not long.MinValue.
            if (typeName.IndexOf("int") > -1 && Convert.ToDecimal(value) == int.MinValue)
            {
                return true;
            }
            if (typeName.IndexOf("double") > -1 && Convert.ToDouble(value) == double.MinValue)
            {
                return true;
            }
            if (typeName.IndexOf("decimal") > -1 && Convert.ToDecimal(value) == decimal.MinValue)
            {
                return true;
            }
            // DateTime.MinValue, the value of an unassigned DateTime, also counts as empty.
            if (typeName.IndexOf("datetime") > -1 && Convert.ToDateTime(value) == DateTime.MinValue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 把实体中可写字段的值转换为字段名与值的集合。
        /// </summary>
        public virtual NHashtable CreateContentValues(T t)
        {
            NHashtable values = new NHashtable();
            // Read-only properties and properties whose value is null are left out entirely, while
            // a minimum-value sentinel is kept as a key with a null value. Example: {Name=null,
            // Age=int.MinValue, Code="x"} gives {Age: null, Code: "x"}.
            foreach (PropertyInfo property in GetPropertyInfoArray())
            {
                if (IsOnlyReadField(property.Name))
                {
                    continue;
                }
                object value = property.GetValue(t, null);
                if (value == null)
                {
                    continue;
                }
                string typeName = property.PropertyType.ToString().ToLower();
                values.Add(property.Name, IsEmptyValue(typeName, value) ? null : value);
            }
            return values;
        }

        /// <summary>
        /// 根据实体中已赋值的属性生成查询条件。
        /// </summary>
        public string BuildWhere(T t)
        {
            if (t == null)
            {
                return string.Empty;
            }
            // Oracle placeholders take a colon, the other providers an at sign; each placeholder
            // is the bare property name, which is also the key BuildParams stores.
            string prefix = _DatabaseType == DatabaseType.Oracle ? ":" : "@";
            string andClause = string.Empty;
            string orClause = string.Empty;
            foreach (PropertyInfo property in GetPropertyInfoArray())
            {
                object value = property.GetValue(t, null);
                if (value == null)
                {
                    continue;
                }
                string valueType = value.GetType().ToString();
                bool isString = valueType.IndexOf("System.String") > -1;
                // A non-string key that converts to 0 is taken as unassigned and adds no
                // condition, so a fresh entity never filters on its key.
                if (IsPrimaryKey(property.Name) && !isString && Common.ConvertToLongWithOutNull(value) == 0)
                {
                    continue;
                }
                if (isString)
                {
                    string text = value.ToString();
                    // "%%" means no filter for this property; any other text containing % becomes
                    // a LIKE term, and those terms are OR-joined while exact matches are
                    // AND-joined. An empty string has no % and still adds Name=@Name.
                    if (text.Equals("%%"))
                    {
                        continue;
                    }
                    if (text.IndexOf("%") > -1)
                    {
                        if (!string.IsNullOrEmpty(orClause))
                        {
                            orClause += " or  ";
                        }
                        orClause += property.Name + " like " + prefix + property.Name;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(andClause))
                        {
                            andClause += " and ";
                        }
                        andClause += property.Name + "=" + prefix + property.Name;
                    }
                }
                else if ((valueType.IndexOf("Int") > -1 || valueType.IndexOf("Decimal") > -1) && !value.ToString().Equals("-10000"))
                {
                    // Only values whose runtime type name contains Int or Decimal reach here
                    // (Int16, Int32, Int64 and Decimal among them); a value whose text is -10000
                    // is skipped, and doubles, dates and booleans never produce a condition.
                    if (!string.IsNullOrEmpty(andClause))
                    {
                        andClause += " and ";
                    }
                    andClause += property.Name + "=" + prefix + property.Name;
                }
            }
            // The OR group is parenthesised and appended after all AND terms. Example: Code="x",
            // Age=5, Name="%ab%" with key Id=0 gives "Code=@Code and Age=@Age and (Name like
            // @Name)"; property order decides the order of terms.
            if (!string.IsNullOrEmpty(orClause))
            {
                orClause = "(" + orClause + ")";
            }
            if (!string.IsNullOrEmpty(andClause) && !string.IsNullOrEmpty(orClause))
            {
                andClause += " and ";
            }
            return andClause + orClause;
        }

        /// <summary>
        /// 根据实体中已赋值的属性生成查询参数。
        /// </summary>
        public NHashtable BuildParams(T t)
        {
            // A null entity gives null here but an empty string from BuildWhere; InitPagedQuery
            // copes with both.
            if (t == null)
            {
                return null;
            }
            // Applies the same skips as BuildWhere so each placeholder written there has one entry
            // here, keyed by the bare property name; LIKE values keep their % characters.
            NHashtable parameters = new NHashtable();
            foreach (PropertyInfo property in GetPropertyInfoArray())
            {
                object value = property.GetValue(t, null);
                if (value == null)
                {
                    continue;
                }
                string valueType = value.GetType().ToString();
                bool isString = valueType.IndexOf("System.String") > -1;
                if (IsPrimaryKey(property.Name) && !isString && Common.ConvertToLongWithOutNull(value) == 0)
                {
                    continue;
                }
                if (isString)
                {
                    if (!value.ToString().Equals("%%"))
                    {
                        parameters.Add(property.Name, value);
                    }
                }
                else if ((valueType.IndexOf("Int") > -1 || valueType.IndexOf("Decimal") > -1) && !value.ToString().Equals("-10000"))
                {
                    parameters.Add(property.Name, value);
                }
            }
            return parameters;
        }

        public PropertyInfo[] GetPropertyInfoArray()
        {
            PropertyInfo[] properties = null;
            try
            {
                Type type = typeof(T);
                // An instance is created and discarded first; if T lacks a public parameterless
                // constructor or its constructor throws, the empty catch leaves the result null.
                Activator.CreateInstance(type);
                // Public instance properties, inherited ones included; the helpers in this class
                // treat each of them as a column of the same name.
                properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            }
            catch (Exception)
            {
            }
            return properties;
        }

        public object GetPropertyValue(T t, string propertyName)
        {
            // Returns null both for an unknown name and for a property whose value is null; the
            // name lookup is case-sensitive.
            PropertyInfo property = typeof(T).GetProperty(propertyName);
            if (property == null)
            {
                return null;
            }
            return property.GetValue(t, null);
        }

        public bool IsPrimaryKey(string propertyName)
        {
            // Linear, case-sensitive name comparison against Common's key list; BuildWhere and
            // BuildParams call it once per property.
            foreach (PropertyInfo property in Common.GetDbKeyFieldList<T>())
            {
                if (property.Name.Equals(propertyName))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsOnlyReadField(string propertyName)
        {
            // Same scan over Common's read-only list; only CreateContentValues consults it, so
            // Fetch and WriteToDb still set read-only properties.
            foreach (PropertyInfo property in Common.GetDbOnlyReadFieldList<T>())
            {
                if (property.Name.Equals(propertyName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This and the other virtual schema, procedure and transaction members below return null,
        /// false or -1 unless a derived handler overrides them.
        /// </summary>
        public virtual ExecuteResult CreateDB(string connectionString, string dbname)
        {
            return null;
        }

        public virtual bool IsTableExist(string tableName)
        {
            return false;
        }

        public virtual ExecuteResult CreateTable(string tableName)
        {
            return null;
        }

        public virtual ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            return null;
        }

        public virtual bool IsFieldExist(FieldClass field)
        {
            return false;
        }

        public virtual ExecuteResult CreateField(FieldClass field)
        {
            return null;
        }

        public virtual ExecuteResult DeleteField(FieldClass field)
        {
            return null;
        }

        public virtual ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            return null;
        }

        public virtual ExecuteResult CreateTable()
        {
            return null;
        }

        public virtual ExecuteResult CreateBizFlowView(string flowCode, string bizViewName, string primary, string datasourceSQL)
        {
            return null;
        }

        /// <summary>
        /// 计算分页后的行号。
        /// </summary>
        public int GetRowNum(PagedQuery pagedQuery, object itemIndex)
        {
            int index;
            try
            {
                // A null or non-numeric itemIndex throws inside the try and counts as 0.
                index = int.Parse(itemIndex.ToString());
            }
            catch
            {
                index = 0;
            }
            // PageIndex is treated as 1-based. Example: PageIndex 3, PageSize 20, itemIndex 5
            // gives 5 + 2 * 20 = 45.
            return index + (pagedQuery.PageIndex - 1) * pagedQuery.PageSize;
        }

        /// <summary>
        /// 生成补齐一页所需的空表格行。
        /// </summary>
        public string AddEmptyRows(PagedQuery pagedQuery, int columns)
        {
            string html = string.Empty;
            // Pads the page up to PageSize rows. Example: PageSize 10, PageRecordCount 7, columns
            // 3 yields 3 rows of 3 &nbsp; cells; a full or overfull page yields an empty string.
            for (int row = 0; row < pagedQuery.PageSize - pagedQuery.PageRecordCount; row++)
            {
                html += "<tr>";
                for (int cell = 0; cell < columns; cell++)
                {
                    html += "<td>";
                    html += "&nbsp;";
                    html += "</td>";
                }
                html += "</tr>\n";
            }
            return html;
        }

        /// <summary>
        /// 合并分页查询原有的条件、参数与实体生成的条件、参数。
        /// </summary>
        public void InitPagedQuery(T t, PagedQuery pagedQuery)
        {
            // Works on the TMP copies so WhereClause and ParamList stay as the caller set them;
            // clearing TMPParamList first lets the same PagedQuery be prepared again without
            // piling up entries.
            pagedQuery.TMPWhereClause = pagedQuery.WhereClause;
            pagedQuery.TMPParamList.Clear();
            if (pagedQuery.ParamList != null)
            {
                foreach (string key in pagedQuery.ParamList.Keys)
                {
                    pagedQuery.TMPParamList.Add(key, pagedQuery.ParamList[key]);
                }
            }
            // t may be null: BuildWhere then returns an empty string and BuildParams null, leaving
            // only the caller's own filter.
            string whereClause = BuildWhere(t);
            NHashtable parameters = BuildParams(t);
            pagedQuery.TableName = _TableName;
            // Example: WhereClause "Status=1" and an entity giving "Code=@Code" produce "Status=1
            // and Code=@Code"; when either side is empty no joining "and" is added.
            if (!string.IsNullOrEmpty(pagedQuery.TMPWhereClause) && !string.IsNullOrEmpty(whereClause))
            {
                pagedQuery.TMPWhereClause += " and ";
            }
            pagedQuery.TMPWhereClause = pagedQuery.TMPWhereClause + whereClause;
            if (parameters != null)
            {
                // Entity parameters are added after the caller's, so a key present in both reaches
                // NHashtable.Add twice.
                foreach (string key in parameters.Keys)
                {
                    pagedQuery.TMPParamList.Add(key, parameters[key]);
                }
            }
        }

        public virtual int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            return -1;
        }

        public virtual ExecuteResult BeginTransaction()
        {
            return null;
        }

        public virtual DataTable GetDataTableWithStoreProc(string storeProcName)
        {
            return null;
        }

        public virtual DataTable GetDataTableWithStoreProc(string storeProcName, NHashtable ht)
        {
            return null;
        }

        public virtual ExecuteResult ExecuteTransactionSQL(string sql, NHashtable ht)
        {
            return null;
        }

        public virtual DataRow GetDataRow(string sql)
        {
            // Passes a null parameter table to the two-argument overload.
            return GetDataRow(sql, null);
        }

        public virtual DataRow GetDataRow(string sql, NHashtable ht)
        {
            DataTable table = GetDataTable(sql, ht);
            // Only the first row is returned; an empty result gives null.
            if (table.Rows.Count != 0)
            {
                return table.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 按主键读取记录。
        /// </summary>
        public virtual T FetchByKey(T t)
        {
            Type type = typeof(T);
            // Only the first key property takes part in the lookup.
            PropertyInfo keyProperty = Common.GetFirstDbKeyField<T>();
            // This blank instance survives only on the non-numeric path, where it serves as a
            // query-by-example holding just the key.
            T result = Activator.CreateInstance<T>();
            string keyType = keyProperty.PropertyType.ToString().ToLower();
            object keyValue = keyProperty.GetValue(t, null);
            // Numeric keys are detected by substring on the lowercased type name, so long and
            // nullable numeric keys take this path as well.
            if (keyType.IndexOf("int") > -1 || keyType.IndexOf("double") > -1 || keyType.IndexOf("decimal") > -1)
            {
                long id = Common.ConvertToLongWithOutNull(keyValue);
                result = Fetch(id);
                // Key 0 marks a new entity for WriteToDb; if a row with key 0 exists, a new entity
                // could not be told apart from it, so the lookup throws rather than return that
                // row.
                if (result != null && id == 0L)
                {
                    throw new Exception("表" + type.Name + "中主键字段" + keyProperty.Name + "存在0值的记录，WriteToDb方法不适用于新增。建议针对该表单独使用Insert或Update方法。");
                }
            }
            else
            {
                // Guid or string keys: copy the key into the blank instance and let Fetch(T) find
                // the matching row.
                keyProperty.SetValue(result, keyValue, null);
                result = Fetch(result);
            }
            return result;
        }

        /// <summary>
        /// 把数据行转换为实体。
        /// </summary>
        public virtual T Fetch(DataRow dr)
        {
            // A null row maps to default(T), null for reference types, which is what FetchByKey
            // and WriteToDb test for.
            if (dr == null)
            {
                return default(T);
            }
            T entity = Activator.CreateInstance<T>();
            foreach (PropertyInfo property in GetPropertyInfoArray())
            {
                string propertyType = property.PropertyType.ToString();
                // Every public property needs a column of the same name; DataRow's string indexer
                // throws ArgumentException otherwise.
                object value = dr[property.Name];
                if (value == DBNull.Value)
                {
                    // Database nulls become an empty string for string properties and null for
                    // everything else.
                    if (propertyType.IndexOf("System.String") > -1)
                    {
                        property.SetValue(entity, string.Empty, null);
                    }
                    else
                    {
                        property.SetValue(entity, null, null);
                    }
                }
                else if (propertyType.IndexOf("System.Int64") > -1)
                {
                    // Int64 is tested on the property type before any column-type test, so a long
                    // property always goes through Convert.ToInt64 of the value's text.
                    property.SetValue(entity, Convert.ToInt64(value.ToString()), null);
                }
                else if (value.GetType().ToString().ToLower().Equals("system.boolean"))
                {
                    // A boolean column is stored as the int 1 or 0, so the receiving property must
                    // accept an int or SetValue throws.
                    value = (bool)value ? 1 : 0;
                    property.SetValue(entity, value, null);
                }
                else if (value.GetType().ToString().ToLower().Equals("system.byte[]"))
                {
                    // 二进制数据不赋值到实体
                }
                else if (propertyType.Equals("System.Nullable`1[System.Double]"))
                {
                    // The exact nullable names are tested before the IndexOf branches below, which
                    // would also match Nullable`1[System.Decimal]; an empty text becomes null.
                    if (string.IsNullOrEmpty(value.ToString()))
                    {
                        value = null;
                    }
                    else
                    {
                        value = Convert.ToDouble(value.ToString());
                    }
                    property.SetValue(entity, value, null);
                }
                else if (propertyType.Equals("System.Nullable`1[System.Decimal]"))
                {
                    if (string.IsNullOrEmpty(value.ToString()))
                    {
                        value = null;
                    }
                    else
                    {
                        value = Convert.ToDecimal(value.ToString());
                    }
                    property.SetValue(entity, value, null);
                }
                else if (propertyType.IndexOf("System.Decimal") > -1)
                {
                    // Plain decimal values round-trip through their text, e.g. 12.50 becomes
                    // "12.50" and then 12.50m.
                    property.SetValue(entity, Convert.ToDecimal(value.ToString()), null);
                }
                else if (propertyType.IndexOf("System.Int32") > -1)
                {
                    property.SetValue(entity, Convert.ToInt32(value.ToString()), null);
                }
                else if (propertyType.IndexOf("System.DateTime") > -1)
                {
                    property.SetValue(entity, Convert.ToDateTime(value.ToString()), null);
                }
                else
                {
                    // Remaining types, such as string, Guid or double, are assigned as read, so
                    // the column's CLR type has to fit the property.
                    property.SetValue(entity, value, null);
                }
            }
            return entity;
        }

        /// <summary>
        /// 记录不存在时新增，存在时用实体中已赋值的属性更新。
        /// </summary>
        public virtual ExecuteResult WriteToDb(T t)
        {
            // A null result means no row with this key, and the entity is inserted as given.
            T current = FetchByKey(t);
            if (current == null)
            {
                return Insert(t);
            }
            foreach (PropertyInfo property in GetPropertyInfoArray())
            {
                // Merge rule per property: a null new value keeps the stored one, a minimum-value
                // sentinel clears it to null, anything else replaces it. Example: stored {Id=7,
                // Name="a", Age=30} with t {Id=7, Name=null, Age=int.MinValue} becomes {Id=7,
                // Name="a", Age=null}.
                object currentValue = property.GetValue(current, null);
                object newValue = property.GetValue(t, null);
                string typeName = property.PropertyType.ToString().ToLower();
                if (newValue != null)
                {
                    currentValue = IsEmptyValue(typeName, newValue) ? null : newValue;
                }
                property.SetValue(current, currentValue, null);
            }
            // Unlike CreateContentValues, the merge also copies read-only properties; Update
            // receives the merged row, not t.
            return Update(current);
        }
    }
}

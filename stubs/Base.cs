// Stand-in for the host platform's SDK: the session context, locale texts, SQL parameters and exceptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Kingdee.BOS
{
    public class Context
    {
        public enum DataBaseCategory
        {
            Master,
            Industry,
            PartnerFramework
        }

        public Context()
        {
            this.UserLocale = CultureInfo.GetCultureInfo(2052);
            this.LogLocale = this.UserLocale;
            this.UseLanguages = new List<LanguageInfo>();
            this.UseLanguageIds = new List<int>();
            this.SysLanguages = new List<LanguageInfo>();
            this.SysLanguageIds = new List<int>();
            this.CurrentOrganizationInfo = new OrganizationInfo();
        }

        public long UserId { get; set; }

        public string UserName { get; set; }

        public string SessionId { get; set; }

        public string UserToken { get; set; }

        public CultureInfo UserLocale { get; set; }

        public CultureInfo LogLocale { get; set; }

        public string DBId { get; set; }

        public string DataCenterName { get; set; }

        public string DataCenterNumber { get; set; }

        public OrganizationInfo CurrentOrganizationInfo { get; set; }

        public List<LanguageInfo> UseLanguages { get; set; }

        public List<int> UseLanguageIds { get; set; }

        public List<LanguageInfo> SysLanguages { get; set; }

        public List<int> SysLanguageIds { get; set; }

        public TimeZoneInfo CurrentUserTimeZone { get; set; }

        public TimeZoneInfo SystemTimeZone { get; set; }

        public Context Clone()
        {
            var c = (Context)this.MemberwiseClone();
            c.UseLanguages = new List<LanguageInfo>(this.UseLanguages);
            c.UseLanguageIds = new List<int>(this.UseLanguageIds);
            c.SysLanguages = new List<LanguageInfo>(this.SysLanguages);
            c.SysLanguageIds = new List<int>(this.SysLanguageIds);
            return c;
        }
    }

    public class LanguageInfo
    {
        public int LocaleId { get; set; }

        public string LocaleName { get; set; }
    }

    public class OrganizationInfo
    {
        public long ID { get; set; }

        public string Name { get; set; }
    }

    public class LocaleValue : IEnumerable<KeyValuePair<int, string>>
    {
        private readonly Dictionary<int, string> values = new Dictionary<int, string>();

        public LocaleValue()
        {
        }

        public LocaleValue(string value)
            : this(value, Thread.CurrentThread.CurrentUICulture.LCID)
        {
        }

        public LocaleValue(string value, int lcid)
        {
            this.values[lcid] = value;
        }

        public string this[int lcid]
        {
            get
            {
                string v;
                return this.values.TryGetValue(lcid, out v) ? v : null;
            }
            set
            {
                this.values[lcid] = value;
            }
        }

        public IEnumerable<int> Keys
        {
            get { return this.values.Keys; }
        }

        public void Add(int lcid, string value)
        {
            this[lcid] = value;
        }

        public IEnumerator<KeyValuePair<int, string>> GetEnumerator()
        {
            return this.values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public override string ToString()
        {
            string v;
            if (this.values.TryGetValue(Thread.CurrentThread.CurrentUICulture.LCID, out v) || this.values.TryGetValue(2052, out v))
            {
                return v;
            }
            return this.values.Values.FirstOrDefault();
        }
    }

    public class KDException : Exception
    {
        public KDException(string code, string message)
            : base(message)
        {
            this.Code = code;
        }

        public string Code { get; private set; }
    }

    public enum KDDbType
    {
        String,
        AnsiString,
        Int32,
        Int64,
        Decimal,
        Double,
        Boolean,
        DateTime,
        Binary,
        Object
    }

    public class SqlParam
    {
        public SqlParam(string name, KDDbType type, object value)
        {
            this.Name = name;
            this.KDDbType = type;
            this.Value = value;
        }

        public SqlParam(string name, DbType type, object value)
            : this(name, KDDbType.Object, value)
        {
        }

        public string Name { get; set; }

        public KDDbType KDDbType { get; set; }

        public object Value { get; set; }
    }
}

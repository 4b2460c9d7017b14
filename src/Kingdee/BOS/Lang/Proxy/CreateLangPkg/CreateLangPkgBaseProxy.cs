using System;

namespace Kingdee.BOS.Lang.Proxy.CreateLangPkg
{
    /// <summary>
    /// Builds one part of a language package for a data centre and locale pair, with progress.
    /// </summary>
    public abstract class CreateLangPkgBaseProxy
    {
        protected Context _ctx;
        protected Context _dataCenterContext;
        protected int _sourceLocaleId;
        protected int _destLocaleId;

        protected CreateLangPkgBaseProxy(Context ctx, Context dataCenterContext, int sourceLocaleId, int destLocaleId)
        {
            this._ctx = ctx;
            this._dataCenterContext = dataCenterContext;
            this._sourceLocaleId = sourceLocaleId;
            this._destLocaleId = destLocaleId;
        }

        public bool Cancel { get; set; }

        public virtual int GetProcessCurCount()
        {
            throw new NotImplementedException();
        }

        public virtual int GetProcessAllCount()
        {
            throw new NotImplementedException();
        }

        public virtual void ProcessResourceExecute()
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Builds a dialog for logging into another data center. CurrentDataCenters filters the full
 * data-center list to the IDs tied to the parent form's DestLocaleId (or keeps all of them), and
 * that list fills the FDataCenterId combo in OnLoad and picks its default in BeforeBindData. On
 * FOK, GetLoginConfig reads and checks the input, then LoginTest either reuses the current Context
 * or validates the credentials through UserServiceProxy. A successful login returns the Context to
 * the parent window and closes the dialog.
 */
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.ServiceFacade.KDServiceClient.User;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang.PlugIn.MainConsole.HomePage
{
    public class SelectLoginDataCenterPlugIn : AbstractDynamicFormPlugIn
    {
        protected const string FDataCenterIdKey = "FDataCenterId";
        /// <summary>
        /// Cached full list, loaded lazily by AllDataCenters.
        /// </summary>
        private List<DataCenter> _allDataCenters = null;

        /// <summary>
        /// Stays null until CurrentDataCenters first builds it, then is kept even if empty.
        /// </summary>
        protected List<DataCenter> _currentDataCenters = null;

        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // A blank first item lets the combo show no selection.
            List<EnumItem> items = new List<EnumItem>()
            {
                new EnumItem()
            };

            if (!CurrentDataCenters.IsEmpty())
            {
                int iSeq = 1;
                // iSeq is read after its increment for EnumId, so the first data center gets Seq 1
                // and EnumId "2", and the second gets Seq 2 and EnumId "3".
                items.AddRange(CurrentDataCenters.Select(s =>
                {
                    EnumItem m = new EnumItem();
                    m.Seq = iSeq++;
                    m.Value = s.Id;
                    m.EnumId = iSeq.ToString();
                    // The caption reads "Name_Number" in the user's locale.
                    m.Caption = new LocaleValue(string.Format("{0}_{1}", s.Name, s.Number), this.Context.UserLocale.LCID);
                    return m;
                }));
            }

            this.View.GetFieldEditor<ComboFieldEditor>(FDataCenterIdKey, -1).SetComboItems(items);
        }

        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);

            // Preselects the data center numbered "K3CloudLangStdNew", but only when it is in the
            // filtered list.
            var dataCenter = this.CurrentDataCenters.FirstOrDefault(w => w.Number == "K3CloudLangStdNew");
            if (dataCenter != null)
            {
                this.View.Model.SetValue(FDataCenterIdKey, dataCenter.Id);
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            if (StringUtils.EqualsIgnoreCase(e.Key, "FOK"))
            {
                string dc, user, pwd;

                if (this.GetLoginConfig(out dc, out user, out pwd))
                {
                    Context ctx;
                    string msg;

                    if (LoginTest(dc, user, pwd, out ctx, out msg))
                    {
                        // Fills a missing DataCenterName from the filtered list by matching DBId,
                        // so the parent receives a named context.
                        if (ctx.DataCenterName.IsNullOrEmpty())
                        {
                            var dataCenter = CurrentDataCenters.FirstOrDefault(w => w.Id == ctx.DBId);
                            if (dataCenter != null)
                            {
                                ctx.DataCenterName = dataCenter.Name;                             }
                        }

                        this.View.ReturnToParentWindow(new FormResult(ctx));
                        this.View.Close();
                    }
                    else if (!msg.IsNullOrEmptyOrWhiteSpace())
                    {
                        this.View.ShowMessage(msg);
                    }
                }
            }
        }

        public bool GetLoginConfig(out string dc, out string user, out string pwd)
        {
            dc = this.View.Model.GetValue(FDataCenterIdKey) as string;
            user = this.View.Model.GetValue("FUserName") as string;
            pwd = this.View.Model.GetValue("FPassword") as string;

            // The data center is checked first, so a user with no selection never sees the
            // credential error.
            if (dc.IsNullOrEmptyOrWhiteSpace())
            {
                this.View.ShowErrMessage("请选择要登陆的数据中心！");
                return false;
            }
            else if (user.IsNullOrEmptyOrWhiteSpace() || pwd.IsNullOrEmptyOrWhiteSpace())
            {
                this.View.ShowErrMessage("用户名和密码不允许为空！");
                return false;
            }

            return true;
        }

        public bool LoginTest(string acctID, string username, string password, out Kingdee.BOS.Context ctx, out string msg)
        {
            msg = string.Empty;
            ctx = null;

            // Choosing the current database skips the credential check and hands back the caller's
            // own Context. A user named Developer (in any case) is refused with a message and a
            // null ctx.
            if (acctID == this.Context.DBId)
            {
                if (StringUtils.EqualsIgnoreCase(this.Context.UserName, "Developer"))
                {
                    msg = string.Format("{0}用户不允许登陆到翻译平台库！", this.Context.UserName);
                }
                else
                {
                    ctx = this.Context;
                    return true;
                }
            }

            else
            {
                UserServiceProxy proxy = new UserServiceProxy();
                // Logs in by name and password with an empty validation code. ctx and msg are
                // taken from the result even when the login fails.
                LoginInfo loginInfo = new LoginInfo
                {
                    AcctID = acctID,
                    AuthenticateType = AuthenticationType.NamePwd,
                    Password = password,
                    Username = username,
                    ValidationCode = ""
                };

                var loginRet = proxy.ValidateUser(null, loginInfo);
                ctx = loginRet.Context;
                msg = loginRet.Message;

                return loginRet.LoginResultType == LoginResultType.Success;
            }

            // Reached only on the refused Developer branch.
            return false;
        }

        protected List<DataCenter> AllDataCenters
        {
            get
            {
                // Fetched again on any read where IsEmpty reports the cache as empty, not only on
                // the first read.
                if (_allDataCenters.IsEmpty())
                {
                    _allDataCenters = DataCenterServiceHelper.GetAllDataCenterList(string.Empty);
                }
                return _allDataCenters;
            }
            set
            {
                _allDataCenters = value;
            }
        }

        protected List<DataCenter> CurrentDataCenters
        {
            get
            {
                // Built once, from the IDs returned by GetCurrentSolutionDataCenters.
                // AllDataCenters entries whose Id is not among them are dropped.
                if (_currentDataCenters == null)
                {
                    _currentDataCenters = new List<DataCenter>();

                    var iDbs = this.GetCurrentSolutionDataCenters();
                    _currentDataCenters.AddRange(this.AllDataCenters.Where(w => iDbs.Contains(w.Id)));
                }
                return _currentDataCenters;
            }
        }

        public DataCenter SelectedDataCenter
        {
            get
            {
                var dataCenterId = this.View.Model.GetValue(FDataCenterIdKey) as string;
                // Returns null when no data center is selected. It also returns null when the
                // selected ID is not in the filtered list.
                if (dataCenterId == null)
                    return null;

                return CurrentDataCenters.FirstOrDefault(w => w.Id == dataCenterId);
            }
        }

        /// <summary>
        /// 按解决方案配置需要登陆的数据库
        /// </summary>
        private List<string> GetCurrentSolutionDataCenters()
        {
            List<string> iDbs = new List<string>();

            //绑定解决方案与数据库关系表
            var destLocaleText = this.View.ParentFormView.OpenParameter.GetCustomParameter("DestLocaleId")?.ToString();
            int destLocaleId;
            // Filters only when DestLocaleId parses to a nonzero int. For example, "2052" queries
            // the solution's data centers, while a missing value, "0" or "abc" falls through to
            // all data centers.
            if (!destLocaleText.IsNullOrEmptyOrWhiteSpace() && int.TryParse(destLocaleText, out destLocaleId) && destLocaleId != 0)
            {
                // destLocaleId is a parsed int, so only digits and a sign can reach the formatted SQL.
                string querySql = string.Format("select FDATACENTERID from t_bas_solutiondbid where FID in \r\n(select fid from T_BAS_RESTEXTTRANFILTER where FDESTLOCALEID = {0})", destLocaleId);
                using (DataTable dt = DBServiceHelper.ExecuteDataSet(this.Context, querySql).Tables[0])
                {
                    // Each row's FDATACENTERID becomes a string ID, which CurrentDataCenters
                    // matches against DataCenter.Id.
                    iDbs = dt.AsEnumerable().Select(p => p["fdatacenterid"].ToString()).ToList();
                }
            }

            // 未绑定，所有数据库
            else
            {
                iDbs = this.AllDataCenters.Select(s => s.Id).ToList();
            }

            return iDbs;
        }
    }
}

// Stand-in for the host platform's SDK: the login proxy, which checks a user's name and password against the data centre's users.
using System;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.ServiceFacade.KDServiceClient.User
{
    public class UserServiceProxy
    {
        /// <summary>
        /// This stub ignores serverUrl and ValidationCode and compares the name and plain password
        /// with T_SEC_USER in the data centre named by AcctID; the platform's proxy sends the login
        /// to the server at serverUrl.
        /// </summary>
        public LoginResult ValidateUser(string serverUrl, LoginInfo info)
        {
            Context ctx = DataCenterService.GetDataCenterContextByID(info.AcctID);
            if (ctx == null)
            {
                return new LoginResult { LoginResultType = LoginResultType.Failure, Message = "Unknown data centre: " + info.AcctID };
            }
            var user = DBUtils.ExecuteDynamicObject(ctx, "select FUSERID, FNAME, FPASSWORD from T_SEC_USER where FNAME = @N and ifnull(FFORBIDSTATUS, 'A') <> 'B'", null,
                new[] { new SqlParam("@N", KDDbType.String, info.Username) }).FirstOrDefault();
            if (user == null || (Convert.ToString(user["FPASSWORD"]) ?? "") != (info.Password ?? ""))
            {
                return new LoginResult { LoginResultType = LoginResultType.Failure, Message = "Wrong user name or password." };
            }
            ctx.UserId = Convert.ToInt64(user["FUSERID"]);
            ctx.UserName = Convert.ToString(user["FNAME"]);
            return new LoginResult { Context = ctx, LoginResultType = LoginResultType.Success };
        }
    }
}

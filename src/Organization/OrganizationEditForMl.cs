/*
 * Edits an organisation's language-work settings: three role checkboxes stay in sync with a
 * comma-separated code field, and two text fields list the translation schemes and users linked to
 * the organisation. On load, the stored codes become ticked boxes, and the linked schemes and
 * users are queried into the companyManage cache and shown as ";"-joined names. An F7 pick
 * replaces one cache and its field, and a rule run just before save drops cached entries whose
 * names were deleted from the text. After a successful save, each cache is written back as the
 * organisation's scheme rows or the users' organisation, and every affected scheme's
 * admitted-organisations text is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DataEntity.OrmUtils;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugInProxy;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;


namespace Kingdee.BOS.Lang.PlugIn.Organization
{
    [Description("伙伴管理-客户端插件")]
    public class OrganizationEditForMl : AbstractBillPlugIn
    {

        /// <summary>
        /// Checkbox keys paired by index with functionCodes; both lists must keep the same order
        /// and length for SetFunctionChecks and SetFunctions to match them.
        /// </summary>
        List<string> functions = new List<string>() { "FIsTranslateBox", "FIsAuditBox", "FIsTestBox" };
        //201	译者
        //202	审核者
        //203	测试员
        List<int> functionCodes = new List<int>() { 201, 202, 203 };
        /// <summary>
        /// Indexed in step with companyManage: index 0 is the scheme field and index 1 the user
        /// field; AfterDoOperation depends on this order through i / 2.
        /// </summary>
        string[] companyManageFields = new string[] {"FMulSolution","FMulUser"};
        /// <summary>
        /// One cached list of (primary key, name) pairs per entry in companyManageFields, same
        /// index; filled on load and on F7 selection, trimmed before save, written as the org's links after it.
        /// </summary>
        List<KeyValuePair<long, string>>[] companyManage = new List<KeyValuePair<long, string>>[]
        {
            new List<KeyValuePair<long, string>>(),
            new List<KeyValuePair<long, string>>()
        };

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            //词条版本编辑不允许修改【方案管理】中已配置的内容
            View.RuleContainer.AddPluginRule("FBillHead", RaiseEventType.BeforeSave, (dataEntity, dymc) => {
                // Trims each cache to the names still present in its text field, so a name deleted
                // by hand also loses its key before AfterDoOperation writes links. Example: cache
                // [(5,"A"),(7,"B")] with text "A" removes (7,"B") and rewrites the field as "A".
                for (int i = 0; i < companyManageFields.Count(); i++)
                {
                    object msValue = Model.GetValue(companyManageFields[i]);
                    // An empty or blank field skips the trim, leaving that cache as it was.
                    if (msValue != null && !string.IsNullOrWhiteSpace(msValue.ToString()))
                    {
                        List<string> msValues = msValue.ToString().Split(';').ToList();//多选方案-保存数据库中的值
                        List<KeyValuePair<long, string>> cachedPairs = companyManage[i];
                        bool hasRemove = false;
                        // Walking backwards keeps RemoveAt from shifting entries not yet visited.
                        for (int j = cachedPairs.Count - 1; j >= 0; j--)
                        {
                            var s = cachedPairs[j];
                            // Matching is by name only, so the key plays no part in deciding what
                            // stays.
                            if (msValues.Contains(s.Value)) continue;
                            cachedPairs.RemoveAt(j);
                            hasRemove = true;
                        }
                        // The field is rewritten only when something was dropped, from the cache
                        // in cache order; a typed name with no cached key then vanishes from the
                        // saved text, while with no removal the text is left as typed.
                        if (hasRemove)
                        {
                            dataEntity[companyManageFields[i]] = string.Join(";", cachedPairs.Select(s => s.Value));
                        }
                    }
                }
            }, companyManageFields);
        }

        public override void BeforeBindData(EventArgs e)
        {
            base.BeforeBindData(e);
            // Hides these layout controls on every bind; a key absent from the layout is skipped.
            string[] ctrls = new[] { "FGropTitle", "FGropTitle1", "FRect", "FRect1" };
            foreach (var c in ctrls)
            {
                var appearance = View.LayoutInfo.GetControlAppearance(c);
                if (appearance != null)
                {
                    View.StyleManager.SetVisible(appearance, null, false);
                }
            }
        }
        public override void AfterLoadData(EventArgs e)
        {
            base.AfterLoadData(e);
            SetFunctionChecks();
            // Fills each cache from the stored links before any F7 pick or save uses it.
            SetMulSolutionAndMulUser();
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            //译者，审核者，测试者 变动
            if (functions.Contains(e.Field.Key))
            {
                // A change to any one of the three boxes rebuilds FOrgFunctions from all three.
                SetFunctions();
            }
        }

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            base.BeforeF7Select(e);
            if (e.FieldKey != "FMulSolution" && e.FieldKey != "FMulUser") return;
            // The scheme field opens the translation-scheme list and the user field the SEC_User
            // list, both as a lookup that shows approved records.
            string formId = e.FieldKey == "FMulSolution" ? FormIdConst.BOS_LangTranSolution : "SEC_User" ; ;
            ListSelBillShowParameter listShowParameter = new ListSelBillShowParameter
            {
                FormId = formId,
                ParentPageId = base.View.PageId,
                IsLookUp = true,
                IsShowApproved = true,
                IsShowUsed = false
            };



            base.View.ShowForm(listShowParameter, delegate (FormResult result)
            {
                object returnData = result.ReturnData;
                if (returnData is ListSelectedRowCollection)
                {
                    ListSelectedRowCollection rows = returnData as ListSelectedRowCollection;
                    // A cancelled dialog or empty selection leaves both cache and field unchanged;
                    // a non-empty pick replaces the cache entirely rather than adding to it.
                    if (rows.Count > 0)
                    {
                        var keyValuePairs = e.FieldKey == "FMulSolution" ? companyManage[0] : companyManage[1];
                        keyValuePairs.Clear();
                        keyValuePairs.AddRange(rows.Select(s => new KeyValuePair<long, string>(Convert.ToInt64(s.PrimaryKeyValue), s.Name)));

                        // The field text is built from the same rows in the same order as the
                        // cache, which lets the save-time trim match names back to keys;
                        // UpdateView then redraws the field.
                        this.Model.BeginIniti();
                        this.Model.SetValue(e.FieldKey, string.Join(";", rows.Select(s => s.Name)));
                        this.Model.EndIniti();
                        this.View.UpdateView(e.FieldKey);
                    }
                }
            });
        }

        public override void AfterDoOperation(AfterDoOperationEventArgs e)
        {
            base.AfterDoOperation(e);
            // Runs only after a save that succeeded, so a failed save writes no links.
            if (e.Operation.Operation != FormOperation.Operation_Save || !e.ExecuteResult) return;
            // The cached picks that the save kept become the org's schemes (their org rows) and
            // users (their org), the links SetMulSolutionAndMulUser reads back.
            object orgId = this.View.Model.GetPKValue();
            // Schemes the org leaves or joins; their admitted-organisations text is rebuilt below.
            List<long> schemes = DBServiceHelper.ExecuteDynamicObject(this.Context, "select FID from t_bas_solutionorg where FORGID = @ORGID", null, null, CommandType.Text,
                new SqlParam("@ORGID", DbType.Int64, orgId)).Select(s => Convert.ToInt64(s["FID"])).Union(companyManage[0].Select(s => s.Key)).ToList();
            // Splits the comma-joined @IDS into integer FIDs; each statement below embeds it as
            // its picks list.
            string picks = "select cast(FID as integer) as FID from table(fn_StrSplit(@IDS, ',', 1))";
            string[] sqls = new string[]
            {
                "delete from t_bas_solutionorg where FORGID = @ORGID and FID not in (" + picks + ")",
                "insert into t_bas_solutionorg (FID, FORGID) select FID, @ORGID from (" + picks + ") p where FID not in (select FID from t_bas_solutionorg where FORGID = @ORGID)",
                "update T_SEC_USER set FORGID = null where FORGID = @ORGID and FUSERID not in (" + picks + ")",
                "update T_SEC_USER set FORGID = @ORGID where FUSERID in (" + picks + ")"
            };
            // i / 2 picks the cache: statements 0 and 1 use schemes, 2 and 3 use users. Deleting
            // before inserting, and clearing before assigning, leaves the org linked to the picked
            // keys. Example: org in schemes 3 and 4, picks 4 and 5: row 3 is deleted, 5 inserted,
            // 4 untouched.
            for (int i = 0; i < sqls.Length; i++)
            {
                DBServiceHelper.Execute(this.Context, sqls[i], new List<SqlParam>
                {
                    new SqlParam("@ORGID", DbType.Int64, orgId),
                    new SqlParam("@IDS", DbType.String, companyManage[i / 2].Select(s => s.Key.ToString()).ToArray())
                });
            }
            // As LangSolutionEdit forms it: the names of the scheme's orgs in row order, joined by ";".
            foreach (long scheme in schemes)
            {
                // Names come in the user's locale; an org without a name row for that locale is
                // left out of the joined text. In the example, schemes 3, 4 and 5 are all rebuilt,
                // since 3 lost the org and 5 gained it.
                DynamicObjectCollection names = DBServiceHelper.ExecuteDynamicObject(this.Context, "select l.FNAME from t_bas_solutionorg s inner join T_ORG_ORGANIZATIONS_L l on l.FORGID = s.FORGID and l.FLOCALEID = @LCID where s.FID = @FID order by s.FENTRYID",
                    null, null, CommandType.Text, new SqlParam("@LCID", DbType.Int32, this.Context.UserLocale.LCID), new SqlParam("@FID", DbType.Int64, scheme));
                DBServiceHelper.Execute(this.Context, "update T_BAS_RESTEXTTRANFILTER set FADMITORGS = @ORGS where FID = @FID", new List<SqlParam>
                {
                    new SqlParam("@ORGS", DbType.String, string.Join(";", names.Select(s => s["FNAME"]))),
                    new SqlParam("@FID", DbType.Int64, scheme)
                });
            }
        }

        /// <summary>
        /// 多选方案 多选负责人
        /// </summary>
        private void SetMulSolutionAndMulUser()
        {
            for (int i = 0; i < companyManageFields.Count(); i++)
            {
                // Schemes are matched on FOrgId and keyed by FID, users on FOrgOrgId and keyed by
                // FUserID.
                var formId = companyManageFields[i].EqualsIgnoreCase("FMulSolution") ? FormIdConst.BOS_LangTranSolution : "SEC_User"; ;
                var fidOrgId = companyManageFields[i].EqualsIgnoreCase("FMulSolution") ? "FOrgId" : "FOrgOrgId"; 
                var fidKey = companyManageFields[i].EqualsIgnoreCase("FMulSolution") ? "FID" : "FUserID";
                DynamicObjectCollection returnData = QueryServiceHelper.GetDynamicObjectCollection(this.Context, new QueryBuilderParemeter()
                {
                    FormId = formId,
                    FilterClauseWihtKey = $"{fidOrgId} = @FOrgId",
                    SelectItems = SelectorItemInfo.CreateItems($"{fidKey},FName")
                }, new List<SqlParam>() { new SqlParam("@FOrgId", DbType.Int64, this.View.Model.GetPKValue()) });
                // An empty result leaves that cache and its field as they were.
                if (!ListUtils.IsEmpty(returnData))
                {
                    var keyValuePairs = companyManage[i];
                    keyValuePairs.Clear();
                    keyValuePairs.AddRange(returnData.Select(s => new KeyValuePair<long, string>(Convert.ToInt64(s[fidKey]), s["FName"].ToString())));
                    this.Model.SetValue(companyManageFields[i], string.Join(";", returnData.Select(s => s["FName"])));
                }
            }
        }

        /// <summary>
        /// 设置权限功能checkbox
        /// </summary>
        private void SetFunctionChecks()
        {
            var funs = this.Model.GetValue("FOrgFunctions");
            // No stored codes means no box is touched.
            if (null == funs) return;
            string[] funArra = funs.ToString().Split(',');
            foreach (string fn in funArra)
            {
                if (StringUtils.IsEmpty(fn)) continue;
                // Each non-empty token must be an integer or Convert.ToInt32 throws; codes not in
                // functionCodes are ignored. Example: "201,203" ticks FIsTranslateBox and
                // FIsTestBox.
                var funInt = Convert.ToInt32(fn);
                for (int i = 0; i < functionCodes.Count; i++)
                {
                    if (functionCodes[i] == funInt)
                    {
                        // Only ticks boxes; a box whose code is not listed keeps its current
                        // value.
                        this.Model.SetValue(functions[i], true);
                    }
                }
            }
        }

        /// <summary>
        /// 收集功能权限
        /// </summary>
        private void SetFunctions()
        {
            List<int> checkFunction = new List<int>();
            for (int i = 0; i < functions.Count; i++)
            {
                var fn = functions[i];
                if (this.Model.GetValue(fn) != null && Convert.ToBoolean(this.Model.GetValue(fn)))
                {
                    checkFunction.Add(functionCodes[i]);
                }
            }
            // Codes follow the order of functions, so translate and test ticked give "201,203" and
            // none ticked gives an empty string.
            this.Model.SetValue("FOrgFunctions", String.Join(",", checkFunction));
        }
    }
}

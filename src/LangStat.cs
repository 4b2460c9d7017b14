/*
 * Shows translation statistics for the grid of the parent form. The grid entity key comes from the
 * "TargetKey" open parameter. The solution name is taken only when the parent is the code-string
 * translation container. At load, the rows are grouped by status into five sets: all,
 * untranslated, translated, verified and deactivated. Each set becomes one row of string, word,
 * letter and character counts in the StatList entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Lang;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.LogHelper;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.Lang.PlugIn
{

    public class LangStat : AbstractDynamicFormPlugIn
    {
        private string _solutionName;
        private string targetEntityKey;

        /// <summary>
        /// Read from the "TargetKey" open parameter during OnInitialize; it names the parent's
        /// entry collection that LoadStatInfo reads.
        /// </summary>
        public string TargetEntityKey
        {
            get
            {
                return targetEntityKey;
            }
        }

        public override void OnInitialize(InitializeEventArgs e)
        {
            if (View.ParentFormView != null && View.ParentFormView.OpenParameter.FormId==FormIdConst.BOS_LangCodeStringTransContainer)
            {
                object customPara = View.OpenParameter.GetCustomParameter("SolutionName");
                if (customPara != null)
                {
                    this._solutionName = customPara.ToString();
                }
            }

            // Read for every parent form, not only the container, and required: a missing
            // parameter throws on ToString.
            targetEntityKey = View.OpenParameter.GetCustomParameter("TargetKey").ToString();
        }

        public override void OnLoad(EventArgs e)
        {
            // Writes null when the parent is not the container or no SolutionName was passed.
            View.Model.SetValue("FSolutionName", this._solutionName);
            LoadStatInfo();
        }

        private void LoadStatInfo()
        {
            DynamicObjectCollection collection = View.Model.DataObject["StatList"] as DynamicObjectCollection;
            // Cleared first so repeated loads do not append a second set of five rows.
            collection.Clear();

            DynamicObjectCollection allTransformation = View.ParentFormView.Model.DataObject[targetEntityKey] as DynamicObjectCollection;

            var allSourceStringArr = allTransformation.Select(data => data["SourceValue"]);
            // DocumentStatus "A" counts as untranslated, while "B" and "C" both count as
            // translated. "C" alone counts as verified, so a verified string is also counted as
            // translated. Deactivation is judged separately by InvalideStatus "B" and overlaps the
            // other sets.
            var noTransSourceStringArr = allTransformation.Where(data => data["DocumentStatus"].ToString() == "A").Select(data => data["SourceValue"]);
            var transSourceStringArr = allTransformation.Where(data => data["DocumentStatus"].ToString() == "B" || data["DocumentStatus"].ToString() == "C").Select(data => data["SourceValue"]);
            var verifyedStringArr = allTransformation.Where(data => data["DocumentStatus"].ToString() == "C").Select(data => data["SourceValue"]);
            var deactiveStringArr = allTransformation.Where(data => data["InvalideStatus"].ToString() == "B").Select(data => data["SourceValue"]);

            AddTranInfo(Kingdee.BOS.Resource.ResManager.LoadKDString("合计", "002073030013282",SubSystemType.BOS), allSourceStringArr.ToList());
            AddTranInfo(Kingdee.BOS.Resource.ResManager.LoadKDString("未翻译", "002073030013285",SubSystemType.BOS), noTransSourceStringArr.ToList());
            AddTranInfo(Kingdee.BOS.Resource.ResManager.LoadKDString("已翻译", "002073030013288", SubSystemType.BOS), transSourceStringArr.ToList());
            AddTranInfo(Kingdee.BOS.Resource.ResManager.LoadKDString("已审核", "002073030013291",SubSystemType.BOS), verifyedStringArr.ToList());
            AddTranInfo(Kingdee.BOS.Resource.ResManager.LoadKDString("已失效", "002073030013294", SubSystemType.BOS), deactiveStringArr.ToList());
        }

        /// <summary>
        /// Builds one StatList row. Words are estimated as one per string plus one per whitespace
        /// character. For example, "Save the file" gives 1 + 2 = 3 words, 11 letters and 13
        /// characters. Consecutive spaces each add a word.
        /// </summary>
        private void AddTranInfo(string title, List<object> DataCollection)
        {
            int stringCount = 0;
            int wordCount = 0;
            int letterCount = 0;
            int charCount = 0;

            stringCount = DataCollection.Count;
            wordCount = stringCount;
            foreach (string item in DataCollection)
            {
                // Counts every single whitespace match, not runs of whitespace.
                var matches = Regex.Matches(item, @"\s");
                wordCount += matches.Count;
                charCount += item.Length;
                letterCount += item.Count(char.IsLetter);
            }

            DynamicObjectCollection collection = View.Model.DataObject["StatList"] as DynamicObjectCollection;
            DynamicObject dataRow = new DynamicObject(collection.DynamicCollectionItemPropertyType);
            dataRow["Description"] = title;
            dataRow["StringCount"] = stringCount.ToString();
            dataRow["WordCount"] = wordCount.ToString();
            dataRow["LetterCount"] = letterCount.ToString();
            dataRow["CharCount"] = charCount.ToString();
            collection.Add(dataRow);
        }
    }
}

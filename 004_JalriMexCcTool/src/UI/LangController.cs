/*
 * Keeps form text and the translation spreadsheet in step with the selected language. GetLang
 * relabels a form's controls through MultiLangUtil whenever the language is not zh_cn. SetLang,
 * only under en_us, compares the keys in the latest multi-language data with the rows loaded from
 * the spreadsheet and writes any new keys back with empty values so they can be translated. Both
 * methods log exceptions instead of throwing them.
 */
using JalriMex.CcTool.Utility;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using MiniExcelLibs;
using System.Windows.Forms.Utility;
using MultiLang = JalriMex.CcTool.Model.Enums.MultiLang;

namespace JalriMex.CcTool.UI
{
    public class LangController
    {
        public static void GetLang(Form _this)
        {
            try
            {
                // Under zh_cn nothing is relabelled, so the form keeps its designer text.
                if (LangUtil.Lang != MultiLang.zh_cn) MultiLangUtil.SetControlLanguageText(_this);
            }
            catch (Exception error)
            {
                Log.Info("Exception=>" + error.Message);
            }
        }
        public static Task SetLang()
        {
            // Runs on a background task so writing the spreadsheet does not block the UI; the
            // returned task lets the closing window wait for it. Exceptions are logged, never rethrown.
            return Task.Run(() =>
            {
                try
                {
                    if (LangUtil.Lang == Model.Enums.MultiLang.en_us)
                    {
                        List<Lang> _excelLang = LangUtil.langs;//excel中原有的数据
                        List<Lang> _newLang = LangUtil.multiLang.langs;//最新的数据
                        if (_newLang != null)
                        {
                            // A missing spreadsheet list starts out empty so that new keys can
                            // still be saved.
                            if (_excelLang == null) _excelLang = new List<Lang>();
                            bool isUpdate = false;
                            foreach (Model.Lang item in _newLang)
                            {
                                //如果Key在excel中不存在则表示该Key是新增的
                                var existing = LangUtil.langs?.FirstOrDefault(t => t.key.Replace("\r\n", "").Trim() == item.key.Replace("\r\n", "").Trim());
                                // Keys are compared with line breaks removed and whitespace
                                // trimmed. The lookup reads LangUtil.langs directly, so when that
                                // is null every incoming key counts as new.
                                if (existing == null)
                                {
                                    isUpdate = true;
                                    // New rows store the normalised key, so " Save\r\n" is stored
                                    // as "Save", and an empty value waits for translation.
                                    _excelLang.Add(new Model.Lang { key = item.key.Replace("\r\n", "").Trim(), value = "" });
                                }
                            }
                            //若有新增或Key值修改，则更新excel，并且Value值为空用于翻译
                            if (isUpdate)
                            {
                                // Rows that LangComparer treats as equal are collapsed before
                                // writing, for example when the same new key appears twice in the
                                // incoming list.
                                _excelLang = _excelLang.Distinct(new LangComparer()).ToList();
                                var data = ReflectUtil.GetData(_excelLang);
                                // The final true overwrites the existing file at
                                // DirUtil.LangExcel, and ExcelType.UNKNOWN lets MiniExcel choose
                                // the format from the file extension.
                                MiniExcel.SaveAs(DirUtil.LangExcel, data, true, "Sheet1", ExcelType.UNKNOWN, null, true);
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    Log.Info("Exception=>" + error.Message);
                }
            });
        }
    }
}

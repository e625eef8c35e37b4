/*
 * Keeps a word lookup table backed by a JSON file, which the constructor loads once. GetTranslate
 * returns a word's entry; an unknown word is added mapping to itself, and the whole table is
 * rewritten at once. The finalizer saves again only if a word was added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace CommonLib.Translate
{
    public class Translate
    {
        private bool bEdited = false;
        private bool bLoadFailed = false;
        /// <summary>
        /// The relative name resolves against the current directory. The constructor reads it
        /// before any caller can set it, so assigning it later only changes where saves go.
        /// </summary>
        public string strDicName { get; set; } = "TranslateDic.json";
      
        // 单词的中英文映射字典
        Dictionary<string, string> DicTranslate = new Dictionary<string, string>(1000);
        public Translate()
        {
            try
            {
                if (File.Exists(strDicName))
                {
                    string strTrans = File.ReadAllText(strDicName);
                    // The fallback keeps the empty table when the file holds JSON null.
                    DicTranslate = JsonConvert.DeserializeObject<Dictionary<string, string>>(strTrans) ?? DicTranslate;
                }
            }
            catch(Exception ex)
            {
                // An unreadable file leaves the table empty instead of failing construction, and
                // is not overwritten.
                bLoadFailed = true;
                LOG.LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Error,ex.Message + ex.StackTrace);
            }
        }

        public string GetTranslate(string strSrc)
        {
            string strDst = string.Empty;
            // The lock object is the table itself, which the constructor replaces before any call
            // can happen, so all callers lock the same instance.
            lock (DicTranslate)
            {
                // E.g. an unseen "Open" returns "Open" and is stored as "Open": "Open"; a null
                // word makes TryGetValue throw ArgumentNullException.
                if (!DicTranslate.TryGetValue(strSrc,out strDst))
                {
                    // 查找不等后需要补充字典
                    strDst = strSrc;
                    DicTranslate.Add(strSrc, strDst);
                    bEdited = true;
                    Save();
                }
            }
            return strDst;
        }
        // New words are saved as they are added, so none wait for the finalizer.
        private void Save()
        {
            if (bLoadFailed) return;
            try
            {
                // Indented puts one entry per line.
                string str = JsonConvert.SerializeObject(DicTranslate, Formatting.Indented);
                File.WriteAllText(strDicName, str);
            }
            catch (Exception ex)
            {
                LOG.LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Error, ex.Message + ex.StackTrace);
            }
        }
        ~Translate()
        {
            if (bEdited) {                 
                Save();
            }
        }
    }

}

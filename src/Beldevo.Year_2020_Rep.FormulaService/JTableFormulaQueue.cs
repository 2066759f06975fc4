/*
 * Holds one shared list of validation formulas, loaded from jtable/{year}/validate.xml under the
 * application base directory. The list is reloaded whenever UserContext's current year differs
 * from the year it was loaded for. A reload builds new formula objects, so every CanRun flag
 * starts as true again. Validators clear each formula's CanRun as they run it, and SetAllCanRun
 * restores the flags to begin another round.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Beldevo.Year_2020_Rep.Configuration;

namespace Beldevo.Year_2020_Rep.FormulaService
{
    /// <summary>
    /// 校验公式队列: 读取当前年度的 jtable/{年度}/validate.xml, 每轮校验中每条公式只执行一次
    /// </summary>
    public class JTableFormulaQueue
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(JTableFormulaQueue));

        /// <summary>
        /// Created on the first access to Instance and reused after that.
        /// </summary>
        private static JTableFormulaQueue _Instance = null;
        public static JTableFormulaQueue Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new JTableFormulaQueue();
                }
                return _Instance;
            }
        }

        #region 属性

        /// <summary>
        /// The year the cached list belongs to; Formulas compares it with the current year on every
        /// access.
        /// </summary>
        private int _Year;
        private List<ModelValidateFormula> _Formulas;
        /// <summary>
        /// 当前年度的校验公式
        /// </summary>
        public List<ModelValidateFormula> Formulas
        {
            get
            {
                if (_Formulas == null || _Year != UserContext.Instance.CurrentYear)
                {
                    _Year = UserContext.Instance.CurrentYear;
                    // For year 2020 the path is {base directory}/jtable/2020/validate.xml.
                    _Formulas = Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("jtable/{0}/validate.xml", _Year)));
                }
                return _Formulas;
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 开始新一轮校验: 所有公式重新可执行
        /// </summary>
        public void SetAllCanRun()
        {
            // Reads through Formulas, so if the year has changed it reloads the list first and
            // then sets the new objects.
            foreach (ModelValidateFormula formula in Formulas)
            {
                formula.CanRun = true;
            }
        }

        private static List<ModelValidateFormula> Read(string path)
        {
            List<ModelValidateFormula> list = new List<ModelValidateFormula>();
            // Only the root's direct formula children are read. A missing attribute becomes null,
            // and the formula text is the element's inner text with surrounding whitespace
            // trimmed.
            foreach (XElement element in XDocument.Load(path).Root.Elements("formula"))
            {
                list.Add(new ModelValidateFormula
                {
                    Table = (string)element.Attribute("table"),
                    Modes = (string)element.Attribute("modes"),
                    Cells = (string)element.Attribute("cells"),
                    Message = (string)element.Attribute("message"),
                    Formula = element.Value.Trim()
                });
            }
            log.Debug(string.Format("读取校验公式{0}条: {1}", list.Count, path));
            return list;
        }

        #endregion
    }
}

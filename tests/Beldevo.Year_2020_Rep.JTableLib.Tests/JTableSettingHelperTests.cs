using System.Collections.Generic;
using System.Linq;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model._2015;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// JTableSettingHelper 读取随程序发布的 2020 年配置表 (jtable/2020, FileData/2020/fxbjy)
    /// </summary>
    [Collection("Singletons")]
    public class JTableSettingHelperTests
    {
        private static JTableSettingHelper Helper()
        {
            UserContext.Instance.CurrentYear = 2020;
            return JTableSettingHelper.Instance;
        }

        [Fact]
        public void TooltipByColumnAndByPosition()
        {
            var helper = Helper();
            Assert.Equal("非财政性教育经费：财政性教育经费以外的各项收入。", helper.GetTooltip("j1_2", "j_bnsr_fczzxz"));
            Assert.Equal("农村学生数", helper.GetName("j2_2", "j_xs_nc"));
            // j1_1: 第6行 第2列起, cloumn_num=5
            Assert.Equal("机构数：填报本单位所属独立核算机构的个数。", helper.GetTooltip2("j1_1", 6, 4));
            Assert.Null(helper.GetTooltip2("j1_1", 6, 5));
            Assert.Equal(7, helper.GetTooltipShowColumn("j1_1", 6, 3));
        }

        [Fact]
        public void TooltipRowWithoutPositionGivesEmpty()
        {
            Assert.Equal("", Helper().GetTooltip2("j2_1", 6, 2));
        }

        [Fact]
        public void CompareDataListFollowsCarriedPosition()
        {
            var helper = Helper();
            Assert.True(helper.isDBColumn("j1_2", 3));
            Assert.Equal(new[] { "5", "5" }, helper.getDBPostion("j1_2"));

            List<ModelJTableCompareData> list = helper.getCompareDataList("j1_2", 6, 3);
            Assert.Equal(new[] { 6, 7, 8 }, list.Select(d => d.Row));
            Assert.Equal(new[] { "j_bnsr_xxx", "j_bnsr_fczzxz", "j_xs_nc" }, list.Select(d => d.ColumnName));
            Assert.Equal("j_bnsr_xj", list[0].LastColumnName);
            Assert.Equal("不可比", list[2].TextValue);
        }

        [Fact]
        public void DBInfoListNamesTablesOfEveryGroup()
        {
            var helper = Helper();
            List<ModelDBInfo> list = helper.getModelDBInfoList();
            Assert.Equal(2, list.Count);
            Assert.Equal("j1_2", list[1].currentTable);
            Assert.Equal("j1_2", list[1].lastTable);
            Assert.Equal(new[] { "j_bnsr_xxx", "j_bnsr_fczzxz" }, list[1].currentColumns);
            Assert.Equal(new[] { "j_bnsr_xj", "j_bnsr_fczzxz" }, list[1].lastColumns);
            Assert.Equal("j2_2", helper.getModelFGAODBInfoList()[1].currentTable);
        }

        [Fact]
        public void FxbjyListFallsBackToProvinceThenDefault()
        {
            var helper = Helper();
            var province = helper.getFxbJYInfoList("11");
            Assert.Equal(4, province.Count);
            // 空白行沿用上一行
            Assert.Equal(new[] { "fxb1", "1", "-15~35", "2", "学校合并、撤销或新建。" },
                new[] { province[1].Key1, province[1].Key5, province[1].Key6, province[1].Key7, province[1].Key8 });
            Assert.Equal("fxb1_1", province[2].Key9);
            Assert.Equal("-10~30", helper.getFxbJYInfoList("3")[0].Key6);
        }

        [Fact]
        public void FxbSettingsAnswerQueries()
        {
            var helper = Helper();
            Assert.True(helper.isJY("FXB1", "3"));
            Assert.False(helper.isJY("fxb2", "3"));
            Assert.Equal(new[] { "1", "2", "3" }, helper.getFxbJYInfoXhList("fxb1"));
            Assert.Equal(new[] { "fxb1", "fxb2" }, helper.SelectByIsJYTable().Select(i => i.TableName));
            Assert.Equal("其中：生均公用经费支出", helper.getZhibiaoName("fxb2", "2"));
            Assert.Single(helper.getFxbJYInfoList("00", "fxb1", "fxb1_2"));
            Assert.Equal(new[] { "6", "7" }, helper.getYYColumnList("j1_2").Select(i => i.Key4));
        }
    }
}

/*
 * Checks the praise plug-ins against an in-memory store that holds two users, a map from user to
 * open id, and one praise from user 101 to user 100. The home tests read the list entity back
 * through Rows. The giving tests follow a save that first looks up the context user's open id;
 * whether that lookup succeeds decides whether the required giver gets filled in.
 */
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class PraiseTests
    {
        /// <summary>
        /// FPraiseUser is marked as required, which is why a save without a giver is refused with
        /// that field's name.
        /// </summary>
        private const string Data = @"{
          'context': { 'userId': 100 },
          'store': {
            'SEC_User': [ { 'Id': 100, 'FUserName': '张三' }, { 'Id': 101, 'FUserName': '李四' } ],
            'T_SEC_XTuserMap': [ { 'FID': 100, 'FUSERID': 100, 'FOPENID': 'xt-100' } ],
            'MOB_PraiseBillInfo': [ { 'Id': 1, 'FPraiseUser_Id': 101, 'FByPraiseUser_Id': 100, 'FDatetime': '2026-12-01T09:00:00', 'FRemarks': '帮忙' } ]
          },
          'forms': {
            'MOB_PraiseHome': { 'entities': [ { 'key': 'FMobileListViewEntity' } ] },
            'MOB_PraiseBillInfo': { 'fields': [
              { 'key': 'FPraiseUser', 'name': '点赞人', 'type': 'BaseData', 'lookup': 'SEC_User', 'mustInput': true },
              { 'key': 'FByPraiseUser', 'type': 'BaseData', 'lookup': 'SEC_User' }, { 'key': 'FDatetime' }, { 'key': 'FRemarks' } ] }
          }
        }";

        private const string Home = "open MOB_PraiseHome Kingdee.BOS.Mobile.FormPlugIns.Praise.PraiseMobHomePlugin";
        private const string Give = "open MOB_MyPraiseing Kingdee.BOS.Mobile.FormPlugIns.Praise.PraiseingMobPlugin";

        /// <summary>
        /// Tests can pass an edited copy of the fixture to vary a single fact.
        /// </summary>
        private static Example.Runner Runner(string data = Data) => Play.With(data.Replace('\'', '"'));

        /// <summary>
        /// Flattens the list entity into giver&gt;receiver remarks for each row, joined by |. A
        /// missing giver leaves the part before &gt; empty.
        /// </summary>
        private static string Rows(Example.Runner runner)
            => string.Join("|", ((Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection)runner.Host.Top.Model.DataObject["MobileListViewEntity"])
                .Select(r => r["FPraiseUser"] + ">" + r["FByPraiseUser"] + " " + r["FRemarks"]));

        [Fact]
        public void HomeListsThePraisesAndOpensRankingAndGiving()
        {
            var runner = Runner();
            runner.Steps(Home);
            Assert.Equal("李四>张三 帮忙", Rows(runner));
            // Buttons 2 and 3 open the ranking form and the giving form.
            Assert.Equal(new[] { "showform MOB_PraiseRanking (MobileShowParameter)" }, runner.Steps("event AfterButtonClick {`Key`: `FbtnPraise2`}"));
            Assert.Equal(new[] { "showform MOB_MyPraiseing (MobileShowParameter)" }, runner.Steps("event AfterButtonClick {`Key`: `FbtnPraise3`}"));
        }

        [Fact]
        public void HomeListsAPraiseWithNoGiver()
        {
            // Removing the giver id leaves the stored praise without FPraiseUser.
            var runner = Runner(Data.Replace("'FPraiseUser_Id': 101, ", ""));
            runner.Steps(Home);
            Assert.Equal(">张三 帮忙", Rows(runner));
        }

        [Fact]
        public void GivingSavesThePraiseFromTheUserFoundByOpenId()
        {
            var runner = Runner();
            runner.Steps(Give, "set FRemarks 谢谢");
            // Without FByPraiseUser, the save stops with a prompt before any open-id lookup is
            // logged.
            Assert.Equal(new[] { "message: 请选择被点赞人！" }, runner.Steps("event AfterButtonClick {`Key`: `FSave`}"));
            runner.Steps("set FByPraiseUser {`Id`: 101}");
            var log = runner.Steps("event AfterButtonClick {`Key`: `FSave`}");
            // The giver comes from the open-id lookup for user 100, and the new bill takes the
            // first generated id, 100001.
            Assert.Equal(new[] { "xuntong GetXunTongOpenID 100", "saved MOB_PraiseBillInfo 100001", "message: 保存成功;" }, log);
            runner.Steps("close", Home);
            // The reopened home lists the new praise after the fixture one.
            Assert.Equal("李四>张三 帮忙|张三>李四 谢谢", Rows(runner));
        }

        [Fact]
        public void GivingWithoutAnOpenIdFailsForWantOfTheGiver()
        {
            // The map now points at user 7, so user 100 has no open id and the giver stays empty.
            var runner = Runner(Data.Replace("'FUSERID': 100", "'FUSERID': 7"));
            runner.Steps(Give, "set FByPraiseUser {`Id`: 101}");
            var log = runner.Steps("event AfterButtonClick {`Key`: `FSave`}");
            // The required-field error carries the field's name and ends with a newline, and
            // nothing is added to the store.
            Assert.Equal(new[] { "xuntong GetXunTongOpenID 100", "error: 保存失败：点赞人是必录项;" + System.Environment.NewLine }, log);
            Assert.Single(runner.Host.Store.Rows("MOB_PraiseBillInfo"));
        }
    }
}

/*
 * Drives the mobile activity, calendar, week and sample form plug-ins through the step runner and
 * checks the log lines, model values and stored rows they leave. Each test builds a runner from a
 * JSON setup (Play.With) holding store tables, form fields, session values or plug-in names, then
 * feeds it steps such as open, set, event, show and close. Steps returns only the lines its own
 * steps logged, so several calls on one runner form a sequence in which later steps act on the
 * form state the earlier ones left. Expected strings are written with backticks, which are turned
 * into double quotes before comparing.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ActivityTests
    {
        /// <summary>
        /// Three activity rows: A on day1 at 09:00 and B on day2 at 14:00, both chosen by the
        /// caller, and C fixed on 2024-03-31. FStatus is a combo whose values 1 and 2 carry the
        /// captions the week list shows. Quotes are swapped only after the days are joined in, so a
        /// day string must hold no apostrophe.
        /// </summary>
        private static string Activities(string day1, string day2) => (@"{
          'store': { 'CRM_ACTIVITY': [
            { 'Id': 501, 'FName': 'A', 'FPlanStartTime': '" + day1 + @" 09:00:00', 'FEssentiality': { 'FDataValue': '很重要' }, 'FStatus': '1' },
            { 'Id': 502, 'FName': 'B', 'FPlanStartTime': '" + day2 + @" 14:00:00', 'FEssentiality': { 'FDataValue': '一般' }, 'FStatus': '2' },
            { 'Id': 503, 'FName': 'C', 'FPlanStartTime': '2024-03-31 10:00:00', 'FEssentiality': { 'FDataValue': '重要' }, 'FStatus': '1' } ] },
          'forms': { 'CRM_ACTIVITY': { 'fields': [ { 'key': 'FStatus', 'type': 'combo', 'items': [ { 'value': '1', 'caption': '未开始' }, { 'value': '2', 'caption': '进行中' } ] } ] } },
          'plugins': { 'BOS_MOB_CalendarWeek': 'MobileCalendarWeekEdit' }
        }").Replace('\'', '"');

        /// <summary>
        /// Title, start date and end date are the mustInput fields that the save's required check
        /// covers; the times and the reminder fields may stay empty.
        /// </summary>
        private const string ActivityForm = @"{ 'forms': { 'BOS_MOB_ActivityEdit': { 'fields': [
            { 'key': 'FActivityTitle', 'name': '主题', 'mustInput': true }, { 'key': 'FStartDate', 'mustInput': true }, { 'key': 'FStartTime' },
            { 'key': 'FEndDate', 'mustInput': true }, { 'key': 'FEndTime' }, { 'key': 'FChkRemind' }, { 'key': 'FAheadTime' } ] } } }";

        [Fact]
        public void ActivityStepsItsReminderAndSavesThroughTheCrmService()
        {
            var runner = Play.With(ActivityForm.Replace('\'', '"'));
            // A new activity opens with a reminder lead of one day (1天).
            Assert.Contains("FAheadTime.value `1天`".Replace('`', '"'), runner.Steps("open BOS_MOB_ActivityEdit MobActivityEdit"));
            // With FChkRemind unticked, Next only gives a message that the reminder is off and
            // must be ticked first.
            Assert.Equal(new[] { "message: 未启用提醒，该按钮不可用；如需使用，请先勾选提醒！" }, runner.Steps("event AfterButtonClick {`Key`: `FBtnNext`}"));
            // Once the reminder is ticked, each Next adds a day: two presses take the lead from 1
            // to 3.
            Assert.Contains("FAheadTime.value `3天`".Replace('`', '"'), runner.Steps("set FChkRemind true", "event AfterButtonClick {`Key`: `FBtnNext`}", "event AfterButtonClick {`Key`: `FBtnNext`}"));
            // Pre takes one day off, from 3 back to 2.
            Assert.Contains("FAheadTime.value `2天`".Replace('`', '"'), runner.Steps("event AfterButtonClick {`Key`: `FBtnPre`}"));
            // A lead that is not a day count is refused and the edit rolled back.
            Assert.Equal(new[] { "edit cancelled FAheadTime" }, runner.Steps("set FAheadTime abc"));
            runner.Steps("set FActivityTitle 拜访", "set FStartDate 2024-03-08", "set FStartTime 09:00", "set FEndDate 2024-03-08", "set FEndTime 10:30");
            // The first save inserts the row under id 100001.
            Assert.Equal(new[] { "saved CRM_ACTIVITY 100001", "message: 保存成功!" }, runner.Steps("event AfterButtonClick {`Key`: `FBtnSave`}"));
            var row = runner.Host.Store.Find("CRM_ACTIVITY", 100001);
            // FPlanStartTime joins FStartDate and FStartTime: 2024-03-08 and 09:00 give 2024-03-08
            // 09:00:00.
            Assert.Equal(new DateTime(2024, 3, 8, 9, 0, 0), row["FPlanStartTime"]);
            // FPreDays holds the lead left by the Pre step, 2天, as the number 2.0.
            Assert.Equal(2.0, row["FPreDays"]);
            // Saving again reuses id 100001 and updates the row, so the table still holds a single
            // activity.
            Assert.Equal(new[] { "saved CRM_ACTIVITY 100001", "message: 保存成功!" }, runner.Steps("event AfterButtonClick {`Key`: `FBtnSave`}"));
            Assert.Single(runner.Host.Store.Rows("CRM_ACTIVITY"));
        }

        [Fact]
        public void ActivityWithAnEmptyRequiredFieldOrARefusedSaveIsNotStored()
        {
            var runner = Play.With(ActivityForm.Replace('\'', '"'));
            runner.Steps("open BOS_MOB_ActivityEdit MobActivityEdit", "set FActivityTitle 拜访", "set FStartDate 2024-03-08");
            // With FEndDate unset the required check fails and names the field.
            Assert.Equal(new[] { "error: 字段 FEndDate 必录！ (必录检查:)" }, runner.Steps("event AfterButtonClick {`Key`: `FBtnSave`}"));
            // An end date of 7 March, before the 8 March start, passes the required check but is
            // refused by the save (end earlier than start); its message ends with
            // Environment.NewLine.
            runner.Steps("set FEndDate 2024-03-07");
            Assert.Equal(new[] { "error: 保存失败：结束时间早于开始时间;" + Environment.NewLine }, runner.Steps("event AfterButtonClick {`Key`: `FBtnSave`}"));
            // Neither refused save left a row behind.
            Assert.Empty(runner.Host.Store.Rows("CRM_ACTIVITY"));
        }

        [Fact]
        public void ActivityBuilderGivesTheDateControlsTheirEmptyTips()
        {
            var runner = Play.With(ActivityForm.Replace('\'', '"'));
            var log = runner.Steps("open BOS_MOB_ActivityEdit MobActivityBuilderPlugIn");
            // Only the two date controls get an emptytip; FStartTime is still sent, with an empty
            // item.
            Assert.Contains("control FStartDate {`key`:`FStartDate`,`item`:{`emptytip`:`开始时间`}}".Replace('`', '"'), log);
            Assert.Contains("control FEndDate {`key`:`FEndDate`,`item`:{`emptytip`:`结束时间`}}".Replace('`', '"'), log);
            Assert.Contains("control FStartTime {`key`:`FStartTime`,`item`:{}}".Replace('`', '"'), log);
        }

        [Fact]
        public void CalendarMarksTheShownMonthAndOpensTheWeekOrANewActivity()
        {
            // Today's date keeps the opening marker independent of the day the test runs.
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            var runner = Play.With(Activities(today, "2024-03-07"));
            // Opening marks today's A alone, since B and C lie in March 2024.
            Assert.Contains(("FCalendar.markers [`" + today + "`]").Replace('`', '"'), runner.Steps("open BOS_MOB_Calendar MobileCalendarEdit"));
            // The month view button marks days inside its StartDate–EndDate range: B on 03-07 and
            // C on 03-31, while A, dated today, lies outside it.
            Assert.Contains("FCalendar.markers [`2024-03-07`,`2024-03-31`]".Replace('`', '"'),
                runner.Steps("event CalendarViewButtonClick {`Key`: `FCalendar`, `StartDate`: `2024-03-01`, `EndDate`: `2024-03-31`}"));
            // A tap with no date does nothing.
            Assert.Empty(runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: ``}"));
            // Tapping a date opens the week form with that date as calendarDate.
            Assert.Contains("showform BOS_MOB_CalendarWeek (MobileShowParameter) {`calendarDate`:`2024-03-07`}".Replace('`', '"'),
                runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: `2024-03-07`}"));
            // The week form is closed so the next event reaches the calendar again.
            runner.Steps("close");
            Assert.Contains("showform BOS_MOB_ActivityEdit (MobileShowParameter)", runner.Steps("event AfterButtonClick {`Key`: `FBtnNewActivity`}"));
        }

        [Fact]
        public void WeekListsItsActivitiesThenATappedDayAndOpensOne()
        {
            var runner = Play.With(Activities("2024-03-05", "2024-03-10"));
            // 2024-03-06 is a Wednesday. The markers and list below hold A on the 5th and B on the
            // 10th but not C on the 31st, so the week shown runs from Monday 4 to Sunday 10 March.
            var log = runner.Steps("open BOS_MOB_CalendarWeek MobileCalendarWeekEdit calendarDate=2024-03-06", "show");
            Assert.Contains("FCalendar.markers [`2024-03-05`,`2024-03-10`]".Replace('`', '"'), log);
            // Row colours follow FStatus: row 1 with status 1 and row 2 with status 2 each get
            // their own ForeColor; format rows count from 1.
            Assert.Contains("FMobileListViewEntity.format [{`Key`:`FStatus`,`Row`:1,`Visible`:true,`ImageKey`:null,`ForeColor`:`255,81,186,255`},{`Key`:`FStatus`,`Row`:2,`Visible`:true,`ImageKey`:null,`ForeColor`:`255,32,167,0`}]".Replace('`', '"'), log);
            // The list shows the text of FEssentiality's FDataValue and the combo caption of
            // FStatus, not the stored codes.
            Assert.Contains("data {`FMobileListViewEntity`:[{`Id`:501,`FName`:`A`,`FEssentiality`:`很重要`,`FStatus`:`未开始`},{`Id`:502,`FName`:`B`,`FEssentiality`:`一般`,`FStatus`:`进行中`}]}".Replace('`', '"'), log);
            // Tapping the 10th narrows the list to that day's B alone.
            runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: `2024-03-10`}");
            Assert.Equal("B", runner.Host.Top.Model.GetValue("FName", 0));
            Assert.Equal(1, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
            // The double-click Row counts from 1, so Row 1 opens the only row left, B, by its id
            // 502.
            Assert.Contains("showform BOS_MOB_AcitivityManager (MobileShowParameter) pkey=502", runner.Steps("event EntityRowDoubleClick {`Key`: `FMobileListViewEntity`, `Row`: 1}"));
        }

        [Fact]
        public void CalendarsFindTheirActivitiesUnderADayFirstCulture()
        {
            // Under en-GB the yyyy-MM-dd dates must still be read as year, month, day: all three
            // March activities are marked, the week of the 6th lists A and B, and a tap on the
            // 10th finds B.
            Play.InCulture("en-GB", () =>
            {
                var runner = Play.With(Activities("2024-03-05", "2024-03-10"));
                Assert.Contains("FCalendar.markers [`2024-03-05`,`2024-03-10`,`2024-03-31`]".Replace('`', '"'),
                    runner.Steps("open BOS_MOB_Calendar MobileCalendarEdit", "event CalendarViewButtonClick {`Key`: `FCalendar`, `StartDate`: `2024-03-01`, `EndDate`: `2024-03-31`}"));
                runner.Steps("open BOS_MOB_CalendarWeek MobileCalendarWeekEdit calendarDate=2024-03-06");
                Assert.Equal(2, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
                runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: `2024-03-10`}");
                Assert.Equal("B", runner.Host.Top.Model.GetValue("FName", 0));
            });
        }

        [Fact]
        public void WeekWithoutADateShowsThisWeek()
        {
            // With no calendarDate the week is the current one, and A falls on today while B lies
            // on 2024-03-07, so only A is listed.
            var runner = Play.With(Activities(DateTime.Today.ToString("yyyy-MM-dd"), "2024-03-07"));
            runner.Steps("open BOS_MOB_CalendarWeek MobileCalendarWeekEdit");
            Assert.Equal(1, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
            Assert.Equal("A", runner.Host.Top.Model.GetValue("FName", 0));
        }

        [Fact]
        public void ProxyFieldsStayDisabledUntilNavok()
        {
            var runner = Play.With("{}");
            // Nine fields open disabled. A button other than navok leaves them as they are, and
            // navok enables all nine and then refreshes the view as its last step.
            Assert.Equal(9, runner.Steps("open BOS_MOB_ActivityBill MobileActivityBillEdit").Count(l => l.EndsWith(".disabled true")));
            Assert.Empty(runner.Steps("event ButtonClick {`Key`: `FOther`}"));
            var log = runner.Steps("event ButtonClick {`Key`: `navok`}");
            Assert.Equal(9, log.Count(l => l.EndsWith(".disabled false")));
            Assert.Equal("updateview", log.Last());
        }

        [Fact]
        public void BatchTipsShowTheParentsResultsOnceThenAnErrorRow()
        {
            // The session value r holds two operation results, one that succeeded and one that
            // failed.
            var runner = Play.With(@"{ 'session': { 'r': { 'type': 'OperateResultCollection', 'value': [
                { 'Name': 'SO-1', 'SuccessStatus': true, 'Message': 'ok' }, { 'Name': 'SO-2', 'SuccessStatus': false, 'Message': 'no' } ] } } }".Replace('\'', '"'));
            // The list form opened first is the parent whose session holds r; the tips form
            // reaches it through _ResultSessionKey.
            var log = runner.Steps("open MOB_List TestActivityEdit", "open BOS_MOB_BatchTips MobBatchTipsEdit _ResultSessionKey=r", "show");
            // FSeq counts from 1 and FStatus turns SuccessStatus into 1 or 0, all as strings.
            Assert.Contains("data {`FMobileListViewEntity`:[{`FSeq`:`1`,`FName`:`SO-1`,`FStatus`:`1`,`FMessage`:`ok`},{`FSeq`:`2`,`FName`:`SO-2`,`FStatus`:`0`,`FMessage`:`no`}]}".Replace('`', '"'), log);
            // Reading the results removes r from the parent's session, so they can be shown only
            // once.
            Assert.False(runner.Host.OpenForms[0].Session.ContainsKey("r"));
            // Opened again, the tips form finds no results and shows one row saying they cannot be
            // shown here and must be handled on the PC.
            runner.Steps("close", "open BOS_MOB_BatchTips MobBatchTipsEdit _ResultSessionKey=r");
            Assert.Equal(1, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
            Assert.Equal("处理结果无法显示，请到PC端处理。", runner.Host.Top.Model.GetValue("FName", 0));
        }

        [Fact]
        public void TravelExpenseListsHoldTheirFixedRows()
        {
            var runner = Play.With("{}");
            // Both lists are filled with fixed rows on opening: five travel-expense rows whose
            // last FText5 is a yuan amount, and three reimbursement rows whose third Items value
            // is long-distance travel.
            runner.Steps("open MOB_TravelExp TestMobileTraVelExpInfo");
            Assert.Equal(5, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
            Assert.Equal("￥2350.00", runner.Host.Top.Model.GetValue("FText5", 4));
            runner.Steps("open MOB_TravelReimbursement TestTravelReimbursement");
            Assert.Equal(3, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
            Assert.Equal("长途交通", runner.Host.Top.Model.GetValue("Items", 2));
        }

        [Fact]
        public void SampleCalendarsMarkDaysAndOpenTheWeekOfATappedDay()
        {
            var runner = Play.With("{}");
            // The sample calendars use fixed 2014 dates, not the store.
            Assert.Contains("FCalendar.value `2014-06-06`".Replace('`', '"'), runner.Steps("open MOB_TestCalendar TestCalendarEdit"));
            Assert.Contains("FCalendar.markers [`2014-03-02`,`2014-03-12`,`2014-03-22`]".Replace('`', '"'), runner.Steps("event CalendarViewButtonClick {`Key`: `FCalendar`}"));
            Assert.Empty(runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: ``}"));
            Assert.Contains("showform BOS_MOB_CalendarWeek (MobileShowParameter) {`calendarDate`:`2014-06-12`}".Replace('`', '"'),
                runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: `2014-06-12`}"));
            // The sample week lists eight fixed rows, the last of them not started (未开始).
            var log = runner.Steps("open MOB_TestCalendarWeek TestCalendarWeek calendarDate=2014-06-12");
            Assert.Contains("FCalendar.value `2014-06-12`".Replace('`', '"'), log);
            Assert.Equal(8, runner.Host.Top.Model.GetEntryRowCount("FMobileListViewEntity"));
            Assert.Equal("未开始", runner.Host.Top.Model.GetValue("FStatus", 7));
            // The schedule marks a run of days from 2014-03-02 to 2014-08-30; only the two ends of
            // the list are checked.
            Assert.Contains(runner.Steps("open MOB_TestSchedule TestMobSchedule"), l => l.StartsWith("FCalendar.markers [`2014-03-02`".Replace('`', '"')) && l.EndsWith("`2014-08-30`]".Replace('`', '"')));
            Assert.Empty(runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: ``}"));
            Assert.Contains("showform BOS_MOB_CalendarWeek (MobileShowParameter) {`calendarDate`:`2014-06-13`}".Replace('`', '"'),
                runner.Steps("event CalendarViewCellClick {`Key`: `FCalendar`, `CalendarDate`: `2014-06-13`}"));
        }

        [Fact]
        public void SchemeListsThreeGoodsWithImagesAndAQuantityPlaceholder()
        {
            var runner = Play.With("{}");
            var log = runner.Steps("open MOB_TestScheme TestMyScheme");
            Assert.Contains("FMobileListViewEntity.format [{`Key`:`FImgState`,`Row`:1,`Visible`:true,`ImageKey`:`select.png`,`ForeColor`:null},{`Key`:`FImgShow`,`Row`:1,`Visible`:true,`ImageKey`:`yenai001.png`,`ForeColor`:null},{`Key`:`FImgState`,`Row`:2,`Visible`:true,`ImageKey`:`select.png`,`ForeColor`:null},{`Key`:`FImgShow`,`Row`:2,`Visible`:true,`ImageKey`:`yenai003.png`,`ForeColor`:null},{`Key`:`FImgState`,`Row`:3,`Visible`:true,`ImageKey`:`unSelect.png`,`ForeColor`:null},{`Key`:`FImgShow`,`Row`:3,`Visible`:true,`ImageKey`:`guodong.png`,`ForeColor`:null}]".Replace('`', '"'), log);
            // Num keeps a leading space: the first row holds the quantity 100 and the second holds
            // the caption 数量 (quantity).
            Assert.Equal(" 100", runner.Host.Top.Model.GetValue("Num", 0));
            Assert.Equal(" 数量", runner.Host.Top.Model.GetValue("Num", 1));
        }

        [Fact]
        public void TestActivityEnablesItsControlsAndShowsTheText()
        {
            var runner = Play.With("{}");
            var log = runner.Steps("open MOB_TestActivity TestActivityEdit");
            // The first logged line, from the opening itself, is skipped; the remaining lines
            // enable FText and FButton in this order.
            Assert.Equal(new[] { "FText.disabled false", "FText.enabled true", "FButton.enabled true", "FButton.disabled false" }, log.Skip(1));
            // With FText still empty, the button reports NULL.
            Assert.Equal(new[] { "message: NULL" }, runner.Steps("event ButtonClick {`Key`: `FButton`}"));
            Assert.Contains("message: 远航", runner.Steps("set FText 远航", "event ButtonClick {`Key`: `FButton`}"));
        }
    }
}

/*
 * Exercises the sign-in, my-location, route, map and locate forms through the scripted runner. The
 * store holds four sign-ins: two by user 100 today, one by user 100 yesterday and one by user 200
 * today. Timestamps are built relative to the current day, so the day-window queries keep matching
 * whenever the tests run. Locations, nearby-place results and map drawing all travel as client
 * events and log lines, so each test pushes an event and checks what the plug-in sends back. One
 * test repeats the day lookups under a day-first culture.
 */
using System;
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class LocationTests
    {
        /// <summary>
        /// Builds a local time at the given day offset and hour in the sortable ISO pattern. For
        /// example, Day(-1, 9) is yesterday at 09:00:00. The invariant pattern keeps the text
        /// independent of culture.
        /// </summary>
        private static string Day(int days, int hour) => DateTime.Today.AddDays(days).AddHours(hour).ToString("s");

        /// <summary>
        /// The T9, T10, Y9 and T11 placeholders are replaced with real times before the quote swap,
        /// and each call builds a fresh store.
        /// </summary>
        private static Example.Runner Runner() => Play.With(@"{
          'context': { 'userId': 100 },
          'store': {
            'MOB_SignInInfo': [
              { 'Id': 1, 'FUserId': 100, 'FSignInTime': 'T9', 'FAddress': '公司', 'FLatitude': 22.1, 'FLongitude': 113.1 },
              { 'Id': 2, 'FUserId': 100, 'FSignInTime': 'T10', 'FAddress': '客户', 'FLatitude': 22.2, 'FLongitude': 113.2 },
              { 'Id': 3, 'FUserId': 100, 'FSignInTime': 'Y9', 'FAddress': '昨天', 'FLatitude': 21.0, 'FLongitude': 112.0 },
              { 'Id': 4, 'FUserId': 200, 'FSignInTime': 'T11', 'FAddress': '别人', 'FLatitude': 20.0, 'FLongitude': 110.0 } ],
            'Test_MOB_MapData': [ { 'Id': 1, 'FEntity': [ { 'FLatitude': 22.5, 'FLongitude': 113.9 }, { 'FLatitude': null, 'FLongitude': 114.0 } ] } ]
          }
        }".Replace("'T9'", "'" + Day(0, 9) + "'").Replace("'T10'", "'" + Day(0, 10) + "'").Replace("'Y9'", "'" + Day(-1, 9) + "'").Replace("'T11'", "'" + Day(0, 11) + "'").Replace('\'', '"'));

        [Fact]
        public void SignInListsTodaysSignInsNewestFirstAndSavesALocatedOne()
        {
            var runner = Runner();
            // Opening lists only user 100's sign-ins from today, newest first, so yesterday's row
            // and user 200's row are left out.
            var log = runner.Steps("open MOB_SignIn SignInEdit");
            Assert.Equal(new[] { "客户", "公司" }, log.Where(l => l.StartsWith("value FAddress[")).Select(l => l.Split('"')[1]));
            // The count label counts the same two rows.
            Assert.Contains("value FText_Number = \"签到记录条数：2条\"", log);
            Assert.Contains("value FText_Month = \"" + DateTime.Today.Month + "月\"", log);
            // The day is padded to two digits.
            Assert.Contains("value FText_Day = \"" + DateTime.Today.Day.ToString("00") + "\"", log);
            // FSignIn only asks the client for a position; nothing is saved until the located
            // event arrives.
            Assert.Equal(new[] { "locate lbs true" }, runner.Steps("event AfterButtonClick {`Key`: `FSignIn`}"));
            // The located event saves a sign-in and reloads the list, so the new row comes first
            // as the newest.
            log = runner.Steps("event AfterMobileClientLocated {`Latitude`: 22.53, `Longitude`: 113.95, `Desc`: `科技园`}");
            Assert.Contains("value FAddress[0] = \"科技园\"", log);
            // After the save, the count label uses different wording from the one set on open.
            Assert.Contains("value FText_Number = \"当天记录条：3条\"", log);
            var saved = runner.Host.Store.Rows("MOB_SignInInfo").Last();
            // The saved row carries the context user as a long, along with the event's description
            // and coordinates.
            Assert.Equal(new object[] { 100L, "科技园", 22.53, 113.95 }, new[] { saved["FUserId"], saved["Address"], saved["Latitude"], saved["Longitude"] });
            Assert.Equal("科技园", runner.Host.Top.Model.GetValue("FAddress", 0));
            Assert.Equal("客户", runner.Host.Top.Model.GetValue("FAddress", 1));
        }

        [Fact]
        public void SignInMenuOpensMyLocationRefreshingOnAnswerAndTheRoute()
        {
            var runner = Runner();
            runner.Steps("open MOB_SignIn SignInEdit");
            // The menu opens MOB_MyLocation, and that form's answer decides whether the sign-in
            // form reloads.
            Assert.Equal(new[] { "showform MOB_MyLocation (MobileShowParameter)" }, runner.Steps("event ButtonClick {`Key`: `TBMENU`, `MenuKey`: `tbMyLocation`}"));
            // A return with no value triggers no refresh.
            Assert.Empty(runner.Steps("return"));
            runner.Steps("event ButtonClick {`Key`: `TBMENU`, `MenuKey`: `tbMyLocation`}");
            // A return of OK refreshes the sign-in form.
            Assert.Equal(new[] { "refresh MOB_SignIn" }, runner.Steps("return `OK`"));
            Assert.Equal(new[] { "showform MOB_Route (MobileShowParameter)" }, runner.Steps("event ButtonClick {`Key`: `TBMENU`, `MenuKey`: `tbRoute`}"));
        }

        [Fact]
        public void MyLocationSearchesNearbyAndSignsInAtTheChosenPlace()
        {
            var runner = Runner();
            // Binding MyLocationEdit makes the menu-opened form run its plug-in, which asks for a
            // position right away.
            runner.Host.Bind("MOB_MyLocation", "MyLocationEdit");
            runner.Steps("open MOB_SignIn SignInEdit");
            var log = runner.Steps("event ButtonClick {`Key`: `TBMENU`, `MenuKey`: `tbMyLocation`}");
            Assert.Equal("locate lbs true", log.Last());
            // Once the position is known, the form searches nearby places of the kind used when
            // none is typed, 餐厅.
            Assert.Equal(new[] { "poisearch 22.5,113.9 餐厅" }, runner.Steps("event AfterMobileClientLocated {`Latitude`: 22.5, `Longitude`: 113.9}"));
            log = runner.Steps("event AfterPoiSearch [{`title`: `面馆`, `latitude`: 22.51, `longitude`: 113.91}, {`title`: `茶楼`, `latitude`: 22.52, `longitude`: 113.92}]");
            Assert.Equal(new[] { "value FTitle[0] = \"面馆\"", "value FTitle[1] = \"茶楼\"" }, log.Where(l => l.StartsWith("value")));
            // Event rows count from 1 while value indexes count from 0, so row 2 is 茶楼 at
            // FTitle[1].
            log = runner.Steps("event EntityRowDoubleClick {`Row`: 2}");
            // The double click saves a sign-in at the chosen place, returns OK and closes. The OK
            // then refreshes the sign-in form.
            Assert.Equal(new[] { "signed in 茶楼 (22.52,113.92)", "return \"OK\"", "close MOB_MyLocation", "refresh MOB_SignIn" }, log);
            Assert.Equal("茶楼", runner.Host.Store.Rows("MOB_SignInInfo").Last()["FAddress"]);
        }

        [Fact]
        public void MyLocationSearchesTheTypedKind()
        {
            var runner = Runner();
            // A typed FSearchType replaces the default kind in the search.
            runner.Steps("open MOB_MyLocation MyLocationEdit", "set FSearchType 银行");
            Assert.Equal(new[] { "poisearch 1,2 银行" }, runner.Steps("event AfterMobileClientLocated {`Latitude`: 1, `Longitude`: 2}"));
        }

        [Fact]
        public void RouteDrawsEachDaysSignInsInOrder()
        {
            var runner = Runner();
            // The route opens on today and draws user 100's sign-ins oldest first as one polyline.
            var log = runner.Steps("open MOB_Route RouteEdit");
            Assert.Equal(new[] { "FMobileMap.polyline [{`latitude`:22.1,`longitude`:113.1,`title`:`公司`},{`latitude`:22.2,`longitude`:113.2,`title`:`客户`}]".Replace('`', '"') }, log.Where(l => l.StartsWith("FMobileMap")));
            // FPrev moves back one day, to yesterday's single point. A second FPrev reaches a day
            // with no sign-ins and draws an empty line.
            Assert.Equal(new[] { "FMobileMap.polyline [{`latitude`:21.0,`longitude`:112.0,`title`:`昨天`}]".Replace('`', '"') }, runner.Steps("event AfterButtonClick {`Key`: `FPrev`}"));
            Assert.Equal(new[] { "FMobileMap.polyline []" }, runner.Steps("event AfterButtonClick {`Key`: `FPrev`}"));
            // Two FNext presses return to today.
            runner.Steps("event AfterButtonClick {`Key`: `FNext`}");
            Assert.Contains("公司", runner.Steps("event AfterButtonClick {`Key`: `FNext`}").Single());
        }

        [Fact]
        public void RouteAndSignInFindTheDaysSignInsUnderADayFirstCulture()
        {
            // en-GB writes the day before the month, and the assertions expect the same rows as
            // under the default culture.
            Play.InCulture("en-GB", () =>
            {
                var runner = Runner();
                Assert.Contains("公司", runner.Steps("open MOB_Route RouteEdit").Single(l => l.StartsWith("FMobileMap")));
                Assert.Contains("昨天", runner.Steps("event AfterButtonClick {`Key`: `FPrev`}").Single());
                runner.Steps("close");
                Assert.Contains("value FText_Number = \"签到记录条数：2条\"", runner.Steps("open MOB_SignIn SignInEdit"));
            });
        }

        [Fact]
        public void MapFormActsByItsMapAction()
        {
            var runner = Runner();
            // MapAction chooses what the map does on load; Skip(1) drops the open step's first log
            // line.
            Assert.Equal(new[] { "FMobileMap.movecamera {\"latitude\":22.5,\"longitude\":113.9}" }, runner.Steps("open Test_MOB_Map TestMapViewEdit MapAction=MoveCamera latitude=22.5 longitude=113.9").Skip(1));
            runner.Steps("close");
            // The second stored point has a null latitude but is still drawn, with a latitude the
            // plug-in supplies.
            Assert.Equal(new[] { "FMobileMap.polyline [{`latitude`:22.5,`longitude`:113.9,`title`:null},{`latitude`:22.534776,`longitude`:114.0,`title`:null}]".Replace('`', '"') }, runner.Steps("open Test_MOB_Map TestMapViewEdit MapAction=AddPolyline").Skip(1));
            runner.Steps("close");
            // PoiSearch runs with an empty kind, which leaves a trailing space in the logged line.
            Assert.Equal(new[] { "poisearch 1.5,2.5 " }, runner.Steps("open Test_MOB_Map TestMapViewEdit MapAction=PoiSearch latitude=1.5 longitude=2.5").Skip(1));
            runner.Steps("close");
            // With no MapAction, the map form emits two FMobileMap calls.
            Assert.Equal(2, runner.Steps("open Test_MOB_Map TestMapViewEdit").Count(l => l.StartsWith("FMobileMap.")));
        }

        [Fact]
        public void MapOpenersSendTheirActionAndTheMapRunsIt()
        {
            var runner = Runner();
            // Binding the map form lets each opener's showform actually run TestMapViewEdit.
            runner.Host.Bind("Test_MOB_Map", "TestMapViewEdit");
            runner.Steps("open MOB_Focus TestMapFocusEdit");
            // The focus opener sends MoveCamera with zero coordinates.
            Assert.Contains("FMobileMap.movecamera {\"latitude\":0.0,\"longitude\":0.0}", runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            // Each opener leaves two forms open, so two closes come before the next opener.
            runner.Steps("close", "close", "open MOB_Line TestAddPolyLineEdit");
            Assert.Contains(runner.Steps("event AfterButtonClick {`Key`: `FButton`}"), l => l.StartsWith("FMobileMap.polyline"));
            runner.Steps("close", "close", "open MOB_Poi TestPoiSearchEdit");
            // The nearby-place opener passes its action and coordinates as string custom
            // parameters. The map then searches at 0,0 with an empty kind.
            Assert.Equal(new[] { "showform Test_MOB_Map (MobileShowParameter) {\"MapAction\":\"PoiSearch\",\"latitude\":\"0\",\"longitude\":\"0\"}", "poisearch 0,0 " }, runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
        }

        [Fact]
        public void LocateTestShowsTheAnsweredPosition()
        {
            var runner = Runner();
            runner.Steps("open MOB_Locate TestMobileLocateEdit");
            Assert.Equal(new[] { "locate lbs true" }, runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            // The answered latitude and longitude are written comma-joined into FText.
            Assert.Equal(new[] { "value FText = \"22.53,113.95\"" }, runner.Steps("event AfterMobileClientLocated {`Latitude`: 22.53, `Longitude`: 113.95}"));
        }

        [Fact]
        public void MapDemoSendsLocateActionsAndShowsTheAddress()
        {
            var runner = Runner();
            runner.Steps("open MOB_MapDemo MobileMapDemoEdit");
            // Each button sends its client action with no parameter.
            Assert.Equal(new[] { "action locate null", "action startLocate null", "action stopLocate null" }, runner.Steps("event ButtonClick {`Key`: `FLocate`}", "event ButtonClick {`Key`: `FStartLocate`}", "event ButtonClick {`Key`: `FStopLocate`}"));
            // The message puts the address first, then longitude before latitude.
            Assert.Equal(new[] { "message: 南山(113.95,22.53)" }, runner.Steps("event AfterMobileClientLocated {`Latitude`: 22.53, `Longitude`: 113.95, `Addr`: `南山`}"));
        }
    }
}

/*
 * Runs a form with a flex field through Play's runner and checks the popup that BeforeF7Select
 * opens: which attribute controls it adds, which row values it loads, and how an edit made in it
 * flows back to the parent row. Each test builds its own runner from the same data, opens BD_Bill,
 * sends text steps and compares the logged lines.
 */
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class FlexTextTests
    {
        /// <summary>
        /// FAuxProp has FF1 and FF2 as attributes, but FF3 appears only among its items, so FF3
        /// tests edits outside the attributes.
        /// </summary>
        private const string Data = @"{
          'forms': { 'BD_Bill': { 'entities': [ { 'key': 'FEntity', 'rows': 2 } ], 'fields': [
            { 'key': 'FAuxProp', 'type': 'flex', 'entity': 'FEntity', 'editForm': 'BOS_FlexEdit',
              'attributes': [ { 'key': 'FF1' }, { 'key': 'FF2' } ], 'items': [ 'FF2', 'FF1', 'FF3' ] } ] } },
          'plugins': { 'BOS_FlexEdit': 'FlexTextFieldEdit' }
        }";

        [Fact]
        public void PopupShowsTheRowsAttributesAndWritesEachEditBackToTheRow()
        {
            var runner = Play.With(Data.Replace('\'', '"'));
            runner.Steps("open BD_Bill TestActivityEdit", "set $$FAuxProp__FF1 red 1");
            var log = runner.Steps("event BeforeF7Select {`FieldKey`: `FAuxProp`, `Row`: 1}");
            // The controls follow the items order, FF2 before FF1, and leave out FF3. FF1 shows
            // the red value set on row 1 before the popup opened.
            Assert.Equal(new[] { "showform BOS_FlexEdit flex FAuxProp[1]", "FDetail.addcontrols [`FF2`,`FF1`]".Replace('`', '"'), "value FF2 = null", "value FF1 = `red`".Replace('`', '"') }, log);
            var parent = runner.Host.OpenForms[0];
            Assert.Equal(new[] { "value FF2 = `XL`".Replace('`', '"'), "value $$FAuxProp__FF2[1] = `XL`".Replace('`', '"'), "updateview FAuxProp" }, runner.Steps("set FF2 XL"));
            Assert.Equal("XL", parent.Model.GetValue("$$FAuxProp__FF2", 1));
            // Row 0 stays null, so the write-back goes only to the row the popup was opened on.
            Assert.Null(parent.Model.GetValue("$$FAuxProp__FF2", 0));
        }

        [Fact]
        public void AnEditOfAFieldOutsideTheAttributesStaysInThePopupButRefreshesTheParent()
        {
            var runner = Play.With(Data.Replace('\'', '"'));
            runner.Steps("open BD_Bill TestActivityEdit", "event BeforeF7Select {`FieldKey`: `FAuxProp`, `Row`: 0}");
            Assert.Equal(new[] { "value FF3 = `x`".Replace('`', '"'), "updateview FAuxProp" }, runner.Steps("set FF3 x"));
            Assert.Null(runner.Host.OpenForms[0].Model.GetValue("$$FAuxProp__FF3", 0));
        }

        [Fact]
        public void PopupOpensAlsoOnAFormWithNoPlugIn()
        {
            var runner = Play.With(Data.Replace('\'', '"'));
            // The dash fills the plug-in place of the open step.
            runner.Steps("open BD_Bill -");
            Assert.Equal("showform BOS_FlexEdit flex FAuxProp[1]", runner.Steps("event BeforeF7Select {`FieldKey`: `FAuxProp`, `Row`: 1}")[0]);
            runner.Steps("set FF2 XL");
            Assert.Equal("XL", runner.Host.OpenForms[0].Model.GetValue("$$FAuxProp__FF2", 1));
        }
    }
}

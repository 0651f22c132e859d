/*
 * A mobile form plug-in that, once data is bound, fills up to five controls with fixed sample
 * content. It opens the MOB_CoreConsole form when a metro item or an entity row is activated.
 * AfterBindData calls one setter per control in a fixed order. Each setter first looks up the
 * control's appearance in the layout and returns without doing anything when the control is
 * absent, so a layout may carry any subset of them. The entry-based setters clear or reuse rows,
 * send format conditions keyed by field and row number, and then call UpdateView; the metro setter
 * passes a list of items to its control instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.BusinessEntity;
using Kingdee.BOS.Mobile.FormPlugIn;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
	[Description("栅格列表&九宫格控件测试")]
	public class TestGridList : AbstractMobilePlugin
	{
		/// <summary>
		/// Calls the base handler first, then each setter. The setters share no state, so changing
		/// their order only changes the order of the refreshes.
		/// </summary>
		public override void AfterBindData(EventArgs e)
		{
			base.AfterBindData(e);
			this.SetMobileList();
			this.SetMobileProxy();
			this.SetListView();
			this.SetGridList();
			this.SetMetroView();
		}

		/// <summary>
		/// Rebuilds FMobileList with four rows named Name0 to Name3, then sets a red text format
		/// and two custom values on FNumber for specific rows.
		/// </summary>
		private void SetMobileList()
		{
			Appearance appearance = base.View.LayoutInfo.GetAppearance("FMobileList");
			if (appearance == null)
			{
				return;
			}
			// Clearing first means every bind starts from zero rows, so the names below always
			// begin at Name0.
			this.Model.DeleteEntryData("FMobileList");
			for (int i = 0; i < 4; i++)
			{
				// The count is read before the row is added, so it equals the zero-based index of
				// the new row. On the first pass the count is 0, so the new row sits at index 0
				// and gets Name0.
				int entryRowCount = this.Model.GetEntryRowCount("FMobileList");
				this.Model.CreateNewEntryRow("FMobileList");
				this.Model.SetValue("FName", "Name" + entryRowCount, entryRowCount);
			}
			// The format condition and the two custom values below target field FNumber by a row
			// number. They are all sent to the control before the single UpdateView call at the
			// end.
			base.View.GetControl<MobileListViewControl>("FMobileList").setFormat(new List<MobileFormatCondition>
			{
				new MobileFormatCondition
				{
					Key = "FNumber",
					Value = "db11",
					ForeColor = "red",
					Row = 1
				}
			});
			base.View.GetControl<MobileListViewControl>("FMobileList").SetCustomPropertyValue("FNumber", "value", "db1", 1);
			base.View.GetControl<MobileListViewControl>("FMobileList").SetCustomPropertyValue("FNumber", "value", "db2", 2);
			base.View.UpdateView("FMobileList");
		}

		/// <summary>
		/// Unlike the other entry setters, this one neither clears nor creates rows. It only sets
		/// one custom value on FLable for row 1 of whatever rows already exist.
		/// </summary>
		private void SetMobileProxy()
		{
			Appearance appearance = base.View.LayoutInfo.GetAppearance("F_kd_MobileProxyEntryEntity");
			if (appearance == null)
			{
				return;
			}
			base.View.GetControl<MobileListViewControl>("F_kd_MobileProxyEntryEntity").SetCustomPropertyValue("FLable", "value", "db1", 1);
			base.View.UpdateView("F_kd_MobileProxyEntryEntity");
		}

		private void SetListView()
		{
			Appearance appearance = base.View.LayoutInfo.GetAppearance("FMobileListViewEntity");
			if (appearance == null)
			{
				return;
			}
			// Clears the entry and batch-creates four rows, so each Row value from 1 to 4 below
			// has a row to target. Each row gets one image condition (FImg) and one caption
			// condition (FLable).
			this.Model.DeleteEntryData("FMobileListViewEntity");
			base.View.Model.BatchCreateNewEntryRow("FMobileListViewEntity", 4);
			List<MobileFormatCondition> formats = new List<MobileFormatCondition>();
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg",
				Value = "bas_CloudReport.png",
				Row = 1
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable",
				Value = "主页",
				Row = 1
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg",
				Value = "bas_ProcessReport.png",
				Row = 2
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable",
				Value = "业绩",
				Row = 2
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg",
				Value = "bas_PeriodServcie.png",
				Row = 3
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable",
				Value = "收藏",
				Row = 3
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg",
				Value = "bas_Set.png",
				Row = 4
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable",
				Value = "设置",
				Row = 4
			});
			base.View.GetControl<MobileListViewControl>("FMobileListViewEntity").setFormat(formats);
			// Uses the untyped GetControl to set listEditable to true before the refresh.
			base.View.GetControl("FMobileListViewEntity").SetCustomPropertyValue("listEditable", true);
			base.View.UpdateView("FMobileListViewEntity");
		}

		private void SetGridList()
		{
			Appearance appearance = base.View.LayoutInfo.GetAppearance("FMobileGridListEntity");
			if (appearance == null)
			{
				return;
			}
			// Creates nine rows, each with an FImg1/FLable1 pair. The same four image and caption
			// pairs repeat, so rows 5 to 8 match rows 1 to 4 and row 9 matches row 2.
			this.Model.DeleteEntryData("FMobileGridListEntity");
			base.View.Model.BatchCreateNewEntryRow("FMobileGridListEntity", 9);
			List<MobileFormatCondition> formats = new List<MobileFormatCondition>();
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_CloudReport.png",
				Row = 1
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "主页",
				Row = 1
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_ProcessReport.png",
				Row = 2
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "业绩",
				Row = 2
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_PeriodServcie.png",
				Row = 3
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "收藏",
				Row = 3
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_Set.png",
				Row = 4
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "设置",
				Row = 4
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_CloudReport.png",
				Row = 5
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "主页",
				Row = 5
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_ProcessReport.png",
				Row = 6
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "业绩",
				Row = 6
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_PeriodServcie.png",
				Row = 7
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "收藏",
				Row = 7
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_Set.png",
				Row = 8
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "设置",
				Row = 8
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FImg1",
				Value = "bas_ProcessReport.png",
				Row = 9
			});
			formats.Add(new MobileFormatCondition
			{
				Key = "FLable1",
				Value = "业绩",
				Row = 9
			});
			base.View.GetControl<MobileListViewControl>("FMobileGridListEntity").setFormat(formats);
			base.View.UpdateView("FMobileGridListEntity");
		}

		/// <summary>
		/// Builds eight GridItem entries and hands them to the metro control through SetItems.
		/// Unlike the entry setters, it makes no UpdateView call.
		/// </summary>
		private void SetMetroView()
		{
			Appearance appearance = base.View.LayoutInfo.GetAppearance("FMetroView1");
			if (appearance == null)
			{
				return;
			}
			List<GridItem> items = new List<GridItem>();
			// Only this item shows a badge, with default text 8, a background colour written as an
			// R,G,B string, and BadgeType 3. The other seven items leave all badge fields unset.
			items.Add(new GridItem
			{
				FKey = "yingwu",
				FIcon = "bas_CloudReport.png",
				FCaption = new LocaleValue("鹦鹉"),
				ShowBadge = true,
				BadgeDefaultText = new LocaleValue("8"),
				BadgeBackColor = "134,186,235",
				BadgeType = 3
			});
			items.Add(new GridItem
			{
				FKey = "xique",
				FIcon = "bas_ProcessReport.png",
				FCaption = new LocaleValue("喜鹊")
			});
			items.Add(new GridItem
			{
				FKey = "wuya",
				FIcon = "bas_PeriodServcie.png",
				FCaption = new LocaleValue("乌鸦")
			});
			items.Add(new GridItem
			{
				FKey = "yuanyang",
				FIcon = "bas_Set.png",
				FCaption = new LocaleValue("鸳鸯")
			});
			// The second four items reuse the icons of the first four and add a 2 suffix to both
			// the key and the caption, so all eight keys stay distinct.
			items.Add(new GridItem
			{
				FKey = "yingwu2",
				FIcon = "bas_CloudReport.png",
				FCaption = new LocaleValue("鹦鹉2")
			});
			items.Add(new GridItem
			{
				FKey = "xique2",
				FIcon = "bas_ProcessReport.png",
				FCaption = new LocaleValue("喜鹊2")
			});
			items.Add(new GridItem
			{
				FKey = "wuya2",
				FIcon = "bas_PeriodServcie.png",
				FCaption = new LocaleValue("乌鸦2")
			});
			items.Add(new GridItem
			{
				FKey = "yuanyang2",
				FIcon = "bas_Set.png",
				FCaption = new LocaleValue("鸳鸯2")
			});
			MetroView control = base.View.GetControl<MetroView>("FMetroView1");
			control.SetItems(items);
		}

		/// <summary>
		/// The check compares the control's key, not the clicked item, so every item of FMetroView1
		/// opens the same form.
		/// </summary>
		public override void MetroViewItemClick(MetroViewItemClickEventArgs e)
		{
			base.MetroViewItemClick(e);
			if (StringUtils.EqualsIgnoreCase(e.Key, "FMetroView1"))
			{
				MobileShowParameter parameter = new MobileShowParameter();
				parameter.FormId = "MOB_CoreConsole";
				base.View.ShowForm(parameter);
			}
		}

		/// <summary>
		/// There is no key check here, so a double click on a row of any entity on the form opens
		/// MOB_CoreConsole.
		/// </summary>
		public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
		{
			base.EntityRowDoubleClick(e);
			MobileShowParameter parameter = new MobileShowParameter();
			parameter.FormId = "MOB_CoreConsole";
			base.View.ShowForm(parameter);
		}

		public override void AfterButtonClick(AfterButtonClickEventArgs e)
		{
			base.AfterButtonClick(e);
			string key = e.Key;
		}
	}
}

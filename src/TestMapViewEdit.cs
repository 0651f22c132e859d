/*
 * Map form plugin. OnInitialize reads the optional latitude, longitude and MapAction custom
 * parameters into fields. AfterBindData then chooses between moving the camera, drawing a polyline
 * from loaded data, or a POI search. A missing or unrecognized action does both the camera move
 * and the polyline. Map calls go through the control keyed "FMobileMap".
 */
using Kingdee.BOS.Business.Bill.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Metadata.EntityElement;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.PlugIn.ViewModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.The3rdParty.MiPush;
using Kingdee.BOS.The3rdParty.MiPush.Options;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 测试地图插件
    /// </summary>
    [Description("地图测试插件")]
    public class TestMapViewEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Stays as newly constructed when no latitude parameter is passed; an empty _mapAction
        /// leads AfterBindData to its fallback branch.
        /// </summary>
        LatLng _latlng = new LatLng();
        string _mapAction = "";

        public override void OnInitialize(InitializeEventArgs e)
        {
            if (e.Paramter.GetCustomParameter("latitude") != null)
            {
                _latlng.latitude = Convert.ToDouble(e.Paramter.GetCustomParameter("latitude"));
                _latlng.longitude = Convert.ToDouble(e.Paramter.GetCustomParameter("longitude"));
            }

            if (e.Paramter.GetCustomParameter("MapAction") != null)
            {
                _mapAction = e.Paramter.GetCustomParameter("MapAction").ToString();
            }
        }

        public override void AfterBindData(EventArgs e)
        {
            // Action names are compared exactly and are case-sensitive, so "movecamera" would fall
            // through to the fallback branch.
            if (_mapAction == "MoveCamera")
            {
                MoveCamera(_latlng);
            }
            else if (_mapAction == "AddPolyline")
            {
                LoadDataAndAddPolyline();
            }
            else if (_mapAction == "PoiSearch")
            {
                PoiSearch(_latlng);
            }
            else
            {
                MoveCamera(_latlng);
                LoadDataAndAddPolyline();
            }
        }

        private void LoadDataAndAddPolyline()
        {
            // Loads "Test_MOB_MapData" objects with no filter and uses only the first; if none is
            // loaded, no polyline is drawn.
            var orderData = BusinessDataServiceHelper.Load(this.View.Context, "Test_MOB_MapData", null, null).FirstOrDefault();
            if (orderData == null)
            {
                return;
            }
            var marker = new List<MarkerOptions>();
            // Each entry row becomes one marker, in row order; null rows are skipped.
            DynamicObjectCollection dyCol = orderData["FEntity"] as DynamicObjectCollection;
            foreach (DynamicObject item in dyCol)
            {
                if (item != null)
                {
                    MarkerOptions body = new MarkerOptions()
                    {
                        latitude = item["FLatitude"] == null ? 22.534776 : double.Parse(item["FLatitude"].ToString()),
                        longitude = item["FLongitude"] == null ? 113.955612 : double.Parse(item["FLongitude"].ToString())
                    };
                    marker.Add(body);
                }
            }
            // An entity with no usable rows draws nothing.
            if (marker != null && marker.Count > 0)
            {
                AddPolyline(marker.ToArray());
            }
        }

        private void MoveCamera(LatLng latlng)
        {
            // The map control is looked up by key on each call.
            var map = View.GetControl<MobileMap>("FMobileMap");
            map.MoveCamera(latlng);
        }

        private void AddPolyline(params MarkerOptions[] markers)
        {
            var map = View.GetControl<MobileMap>("FMobileMap");
            map.AddPolyline(markers);
        }

        private void PoiSearch(LatLng latlng)
        {
            // The search starts at the given point; the second argument is passed as an empty
            // string.
            View.PoiSearch(latlng, "");
        }
    }
}

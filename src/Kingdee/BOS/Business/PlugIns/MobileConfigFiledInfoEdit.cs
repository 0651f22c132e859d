/*
 * Runs a picker dialog that lets the user choose one field of a given form and hands its key back
 * to the calling window. OnInitialize reads the form id and the entry key, then loads that form's
 * metadata. GetTreeViewData builds root-level nodes for the head entity and for the entity whose
 * key matches the entry key, each holding that entity's non-proxy fields as children. A single
 * click records the node id, and the OK button or a double-click passes it to ReturnData, which
 * returns it and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Business.PlugIns
{
    /// <summary>
    /// 单据字段选择插件
    /// </summary>
    [Description("单据字段选择插件")]
    public class MobileConfigFiledInfoEdit : AbstractDynamicFormPlugIn
    {
        // 需要获取字段的单据唯一标识
        private string strFormId = string.Empty;

        // 需要获取字段的单据头或者单据体的唯一标识
        private string strEntryMarkID = string.Empty;

        // 单据信息
        private BusinessInfo businessInfo;

        // 选中的字段
        private string strSelectField = string.Empty;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // FORMID names the form whose fields are listed and FENTRYMARKID the entry whose
            // fields are listed beside the head's; a missing parameter keeps the empty default.
            object customParameter = e.Paramter.GetCustomParameter("FORMID");
            if (customParameter != null)
            {
                this.strFormId = customParameter.ToString();
            }
            customParameter = e.Paramter.GetCustomParameter("FENTRYMARKID");
            if (customParameter != null)
            {
                this.strEntryMarkID = customParameter.ToString();
            }
            // 如果单据唯一标识为空，不可继续
            if (string.IsNullOrWhiteSpace(this.strFormId))
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("没有传递单据的唯一标识！", "002014030005245", SubSystemType.MOB, new object[0]), "", MessageBoxType.Advise);
                return;
            }
            // The metadata is loaded once here and kept in businessInfo for every later tree
            // request.
            FormMetadata metaData = MetaDataServiceHelper.GetFormMetaData(this.Context, this.strFormId);
            this.businessInfo = metaData.BusinessInfo;
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            // The key is upper-cased so the comparison ignores case: OK returns the selection,
            // Exit closes without returning anything, and any other button is ignored.
            string barItemKey = e.BarItemKey.ToUpperInvariant();
            if (barItemKey != null)
            {
                if (!(barItemKey == "TBBUTTON_OK"))
                {
                    if (!(barItemKey == "TBBUTTON_EXIT"))
                    {
                        return;
                    }
                }
                else
                {
                    this.ReturnData();
                    return;
                }
                this.View.Close();
            }
        }

        public override void TreeNodeClick(TreeNodeArgs e)
        {
            base.TreeNodeClick(e);
            // Any clicked node id is stored, including an entity node's id, so ReturnData has to
            // check it before returning it.
            this.strSelectField = e.NodeId;
        }

        public override void TreeNodeDoubleClick(TreeNodeArgs e)
        {
            // A double-click returns at once, using the id stored by the preceding single click;
            // ReturnData closes the dialog only when a field was chosen.
            ReturnData();
        }

        public override List<TreeNode> GetTreeViewData(TreeNodeArgs treeNodeArgs)
        {
            // 根节点下面的子节点才获取，其他情况直接返回
            if (!string.IsNullOrWhiteSpace(treeNodeArgs.NodeId) && treeNodeArgs.NodeId != "0") return null;
            // 没有单据信息（未传递单据唯一标识）时没有字段可列
            if (this.businessInfo == null) return null;
            
            // 返回树节点
            return GetTreeView();
        }

        // 数据生成树形结构
        private List<TreeNode> GetTreeView()
        {
            List<TreeNode> treeVal = new List<TreeNode>();
            IList<Entity> entrys = businessInfo.Entrys;

            // 获取单据体或者单据体的字段
            for (int i = 0; i < entrys.Count; i++)
            {
                // An entity is listed when it is the head or when its key equals the passed entry
                // key, ignoring case, so the tree shows the head fields plus those of the chosen
                // entry.
                if (entrys[i] is HeadEntity || entrys[i].Key.ToUpperInvariant() == this.strEntryMarkID.ToUpperInvariant())
                {
                    // Every entity node gets id "1" and hangs under root id "0"; ReturnData
                    // refuses "1", so only field nodes, whose ids are field keys, can be returned.
                    TreeNode node = new TreeNode()
                    {
                        parentid = "0",
                        id = "1",
                        text = entrys[i].Name,
                        children = GetChildNodes(string.Empty, entrys[i].Fields)
                    };
                    treeVal.Add(node);
                }
            }
            return treeVal;
        }

        // 查找树节点的叶子节点
        private List<TreeNode> GetChildNodes(string parentKey, List<Field> fields)
        {
            List<TreeNode> treeVal = new List<TreeNode>();
            if (fields != null)
            {
                TreeNode node;
                foreach (var field in fields)
                {
                    // Proxy fields are left out, so for fields A, P (a proxy) and B the entity
                    // node gets two children, A and B.
                    if (field is ProxyField)
                    {
                        continue;
                    }
                    node = new TreeNode();
                    node.id = field.Key;
                    node.text = field.Name;
                    treeVal.Add(node);
                }
            }
            return treeVal;
        }

        private void ReturnData()
        {
            // An empty id means nothing was clicked and "1" means an entity node was clicked; both
            // keep the dialog open with a message.
            if (string.IsNullOrWhiteSpace(strSelectField) || strSelectField.Equals("1"))
            {
                this.View.ShowMessage(ResManager.LoadKDString("字段选择错误，请重新选择！", "002014030005248", SubSystemType.MOB, new object[0]));
                return;
            }
            JSONObject jsonObject = new JSONObject();
            // The parent receives one object whose FieldKey holds the selected field key as a
            // string.
            jsonObject.Add("FieldKey", this.strSelectField);
            this.View.ReturnToParentWindow(jsonObject);
            this.View.Close();
        }

    }
}

/*
 * Holds one published mobile function as plain properties, with its form id and table name as
 * constants, and has no behavior.
 */
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    public class PublishFuncDetail
    {
        public const string FormId = "MOB_PublishFuncDetail";
        public const string TableName = "T_BAS_MOBILECONSOLE";
        public string Id { get; set; }
        public string Number { get; set; }
        public LocaleValue Name { get; set; }
        public string ObjectTypeId { get; set; }
        public string ObjectTypeName { get; set; }
        public string PermissionItemId { get; set; }
        public int Seq { get; set; }
        public bool Status { get; set; }
        public bool IsSysPreSet { get; set; }
        /// <summary>
        /// StatusName and TypeName are separate strings, and nothing here keeps them in step with
        /// Status and Type.
        /// </summary>
        public string StatusName { get; set; }
        public string Type { get; set; }
        public string TypeName { get; set; }
        public string CustomParams { get; set; }
        public string FuncGroupID { get; set; }
        public string appIcon { get; set; }
    }
}

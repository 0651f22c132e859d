/*
 * Keeps two JSON lists for a mobile grouping view: FormGroups holds the group choices, built from
 * form group metadata, from group fields or from ready JSON objects, and GroupLink holds the
 * ordered path of group nodes the user has visited. InitCurrFormGroup picks the current group from
 * FormGroups, and ResetCurrFormGroup switches to another group and restarts the path at it.
 * AddGroupLink and RemoveGroupLinkAfterId cut and extend that path as the user moves between
 * levels. The add methods create both lists on first use. Entries are matched by their "id" value,
 * except in the default lookup.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using System;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    class F8GroupService
    {
        /// <summary>
        /// Entries built here are JSONObjects with id, name, formid, isDefault and fType, while
        /// entries added as a JSONObject keep whatever keys they carry.
        /// </summary>
        public JSONArray FormGroups { get; set; }


        public JSONArray GroupLink { get; set; }


        public JSONObject CurrFormGroup { get; set; }


        /// <summary>
        /// Prefers the first entry whose isDefault equals 1, then the first entry of any kind. When
        /// FormGroups is null, CurrFormGroup becomes an empty JSONObject; when it is empty,
        /// CurrFormGroup becomes null.
        /// </summary>
        public void InitCurrFormGroup()
        {
            JSONObject formGroup = new JSONObject();
            if (this.FormGroups != null)
            {
                formGroup = this.FormGroups.FirstOrDefault((object g) => ((JSONObject)g)["isDefault"].Equals(1)) as JSONObject;
                if (formGroup == null)
                {
                    formGroup = this.FormGroups.FirstOrDefault<object>() as JSONObject;
                }
            }
            this.CurrFormGroup = formGroup;
        }


        /// <summary>
        /// Nothing here is checked: the id must belong to an entry in FormGroups and GroupLink must
        /// already exist. The path is then reset so that it holds only that group, with an empty
        /// parentId.
        /// </summary>
        public void ResetCurrFormGroup(string id)
        {
            JSONObject formGroup = this.FormGroups.FirstOrDefault((object g) => ((JSONObject)g)["id"].Equals(id)) as JSONObject;
            this.CurrFormGroup = formGroup;
            this.GroupLink.Clear();
            this.AddGroupLink(formGroup["id"].ToString(), formGroup["name"].ToString(), "", true);
        }


        /// <summary>
        /// Adds an entry only when no existing entry has the same id, which is the GroupFieldKey. A
        /// GroupField supplies its group form id and its default flag, with fType 0. A
        /// BaseDataField supplies its lookup form id, with isDefault 0 and fType 1. Any other field
        /// type gives an empty formid and zeros.
        /// </summary>
        public void AddFormGroups(FormGroup formGroup)
        {
            if (formGroup != null)
            {
                if (this.FormGroups == null)
                {
                    this.FormGroups = new JSONArray();
                }
                object fg = this.FormGroups.FirstOrDefault((object g) => ((JSONObject)g)["id"].Equals(formGroup.GroupFieldKey));
                if (fg == null)
                {
                    string formid = "";
                    int isDefault = 0;
                    int fType = 0;
                    if (formGroup.GroupField is GroupField)
                    {
                        GroupField groupField = (GroupField)formGroup.GroupField;
                        formid = groupField.GroupFormId;
                        isDefault = groupField.DefaultGroupCatalog;
                    }
                    else if (formGroup.GroupField is BaseDataField)
                    {
                        BaseDataField baseDataField = (BaseDataField)formGroup.GroupField;
                        formid = baseDataField.LookUpObject.FormId;
                        isDefault = 0;
                        fType = 1;
                    }
                    this.FormGroups.Add(new JSONObject
                    {
                        {
                            "id",
                            formGroup.GroupFieldKey
                        },
                        {
                            "name",
                            formGroup.Name.ToString()
                        },
                        {
                            "formid",
                            formid
                        },
                        {
                            "isDefault",
                            isDefault
                        },
                        {
                            "fType",
                            fType
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Uses the same entry shape and duplicate check as the FormGroup overload, keyed by the
        /// field's Key, with fType always 0.
        /// </summary>
        public void AddFormGroups(GroupField groupField)
        {
            if (groupField != null)
            {
                if (this.FormGroups == null)
                {
                    this.FormGroups = new JSONArray();
                }
                object fg = this.FormGroups.FirstOrDefault((object g) => ((JSONObject)g)["id"].Equals(groupField.Key));
                if (fg == null)
                {
                    string formid = groupField.GroupFormId;
                    int isDefault = groupField.DefaultGroupCatalog;
                    int fType = 0;
                    this.FormGroups.Add(new JSONObject
                    {
                        {
                            "id",
                            groupField.Key
                        },
                        {
                            "name",
                            groupField.Name.ToString()
                        },
                        {
                            "formid",
                            formid
                        },
                        {
                            "isDefault",
                            isDefault
                        },
                        {
                            "fType",
                            fType
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Appends the object as given, without the duplicate id check that the other overloads
        /// make.
        /// </summary>
        public void AddFormGroups(JSONObject formGroup)
        {
            if (formGroup != null)
            {
                if (this.FormGroups == null)
                {
                    this.FormGroups = new JSONArray();
                }
                this.FormGroups.Add(formGroup);
            }
        }


        /// <summary>
        /// When an entry already shares parentId, the path is cut back to the parent so that a
        /// sibling replaces the old branch. Example: with A (parent ""), B (parent A) and C (parent
        /// B), adding D with parent A finds B, keeps only A and appends D, giving A, D. A parentId
        /// that matches no id in the path, such as an empty root parentId, cuts nothing.
        /// </summary>
        public void AddGroupLink(string id, string name, string parentId, bool hasChild = true)
        {
            if (this.GroupLink == null)
            {
                this.GroupLink = new JSONArray();
            }
            object sameId = this.GroupLink.FirstOrDefault((object g) => ((JSONObject)g)["id"].Equals(id));
            object sameParent = this.GroupLink.FirstOrDefault((object g) => ((JSONObject)g)["parentId"].Equals(parentId));
            if (sameParent != null)
            {
                this.RemoveGroupLinkAfterId(((JSONObject)sameParent)["parentId"].ToString());
            }
            // An entry that the cut removed is added again.
            if (sameId == null || !this.GroupLink.Contains(sameId))
            {
                JSONObject link = new JSONObject();
                link.Put("id", id);
                link.Put("name", name);
                link.Put("parentId", parentId);
                link.Put("hasChild", hasChild);
                this.GroupLink.Add(link);
            }
        }


        /// <summary>
        /// Keeps the entry with the given id and drops every entry after it. An unknown id or a
        /// null GroupLink changes nothing.
        /// </summary>
        public void RemoveGroupLinkAfterId(string id)
        {
            if (this.GroupLink != null)
            {
                object link = this.GroupLink.FirstOrDefault((object g) => ((JSONObject)g)["id"].Equals(id));
                if (link != null)
                {
                    int index = this.GroupLink.IndexOf(link);
                    // Example: with five entries and the match at index 1, after is 3 and entries
                    // 2 to 4 are removed. A match at the last index gives 0, so nothing is
                    // removed.
                    int after = this.GroupLink.Count - index - 1;
                    if (after > 0)
                    {
                        this.GroupLink.RemoveRange(index + 1, after);
                    }
                }
            }
        }
    }
}

/*
 * Holds one function group's id, number, localized name, order and default flag.
 */
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    public class PublishFuncGroup
    {
        public const string FormId = "MOB_PublishFuncGroup";
        public string Id { get; set; }
        public string Number { get; set; }
        public LocaleValue Name { get; set; }
        public int Seq { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>
        /// Gives the localized name as the group's display text.
        /// </summary>
        public override string ToString()
        {
            return (string)Name;
        }
    }
}

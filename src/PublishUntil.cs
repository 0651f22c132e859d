/*
 * Declares an empty internal class with no members.
 */
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    internal class PublishUntil
    {
    }
}

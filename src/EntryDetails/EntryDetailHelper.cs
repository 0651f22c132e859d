/*
 * Declares an internal helper class that has no members.
 */
namespace Kingdee.BOS.Mobile.FormPlugIns.EntryDetails
{
    class EntryDetailHelper
    {
    }
}

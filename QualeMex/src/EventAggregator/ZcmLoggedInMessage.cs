/*
 * Empty marker message; publishing it after a ZCM login makes the shell open the publish page.
 */
namespace QualeMex.EventAggregator
{
    public class ZcmLoggedInMessage
    {
    }
}

/*
 * Empty marker type whose type alone signals going back.
 */
namespace NCollector.ViewModels.Messages
{
    public class GoBackMessage
    {
        public GoBackMessage()
        {            
        }
    }
}

/*
 * Data-free message; subscribers act on receiving it alone.
 */
namespace Talsalia.Messages
{
    public class ServerIsUnderMaintenanceMessage
    {
        public ServerIsUnderMaintenanceMessage()
        {
        }
    }
}

/*
 * Turns each XML message handed to ProcessXml into a NotificationSystem message; the Server is
 * created under the name "ui:notification_messages" with this object as its handler.
 */
using FrameWork.Communication3.CLR;
using Framework.UI;
using System;
using System.Xml.Linq;

namespace Components.UI.Config
{
    class NotificationSystemServer : CommunicationsServerInterface
    {
        private Server m_Server;

        public NotificationSystemServer() 
        {
            m_Server = new Server("ui:notification_messages", this);
        }

        public override void ProcessXml(Xml p_msg)
        {
            XElement xml = XElement.Parse(p_msg.GetDataString());
            string message = xml.Attribute("message")?.Value;
            PriorityLevel level = PriorityLevel.Low;
            // Level names must match exactly, so "Low", a lowercase name such as "high" or a
            // missing attribute all give Low. A message with no message attribute is dropped, and
            // text that is not well-formed XML makes XElement.Parse throw.
            switch (xml.Attribute("priority_level")?.Value)
            {
                case "Custom":
                    level = PriorityLevel.Custom;
                    break;
                case "High":
                    level = PriorityLevel.High;
                    break;
                case "Medium":
                    level = PriorityLevel.Medium;
                    break;
                case "None":
                    level = PriorityLevel.None;
                    break;
                default:
                    break;

            }

            if (message != null)
            {
                NotificationSystem.Instance.AddMessage(message, level);
            }
        }
    }
}

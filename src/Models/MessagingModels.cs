/*
 * Three messaging lookup shapes for push-notification status, message group and push status. Each
 * consists of an optional Id, a Code and a Description.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PushNotificationStatusModel
    {


        #region DataMembers
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }
        #endregion

    }

    public class MessageGroupModel
    {
        #region DataMembers
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }
        #endregion


    }

    public class PushStatusModel
    {
        #region DataMembers
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }
        #endregion
    }
}

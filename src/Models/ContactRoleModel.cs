/*
 * Pairs a contact role Id, which may be null, with its description.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{

    public class ContactRoleModel
    {

        [DataMember]
        public long? Id { get; set; }
        [DataMember]
        public String Description { get; set; }
    }

}

/*
 * Plain data shapes: a named group of contact addresses, and a group entry whose space_used is
 * nullable so it can be absent.
 */
namespace Libms2.Model
{
    public class Address
    {
        public string company;
        public string department;
        public string post;
        public string email;
        public string family_name;
        public string first_name;
    }

    public class GroupEntry
    {
        public string id;
        public string name;
        public string common_name;
        public long? space_used;
    }

    public class AddressGroup
    {
        public string name;
        public Address[] addresses;
    }
}

using System.Net;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// A member of a multicast group, as its presence packets describe it.
    /// </summary>
    public class GroupMember
    {
        public byte ID { get; set; }
        public string Name { get; set; }
        public IPEndPoint EndPoint { get; set; }
        public bool ReadyToPlay { get; set; }
    }
}

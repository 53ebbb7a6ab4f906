/*
 * Holds one headset's connected flag and its vendor and product identifiers, and builds a path
 * string from the two identifiers.
 */
namespace HeadSets.Fenlanix
{
    using HeadSet;
    using HeadSet.Log;
    using static HeadSet.LogExtension;
    using static HeadSet.HeadSetMgr;
    
    internal class DeviceInfo
    {
        public DeviceInfo()
        {
            // Starts disconnected with empty identifiers, so GetHeadsetPath returns the empty
            // string until both identifiers are set.
            this.Connected = false;
            this.VendorId = string.Empty;
            this.ProductId = string.Empty;
        }

        /// <summary>
        /// Headset connected
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// VendorId
        /// </summary>
        public string VendorId { get; set; }

        /// <summary>
        /// ProductId
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Get headset path
        /// </summary>
        public string GetHeadsetPath()
        {
            string headsetPath = string.Empty;

            // Both identifiers must be non-null and non-empty, or the empty string is returned;
            // for example, VendorId "12" and ProductId "34" give "vid_12&pid_34".
            if (!string.IsNullOrEmpty(this.VendorId) && !string.IsNullOrEmpty(this.ProductId))
            {
                headsetPath = @"vid_" + this.VendorId + "&pid_" + this.ProductId;
            }

            return headsetPath;
        }
    }
}

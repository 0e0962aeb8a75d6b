namespace BradaTra
{
    /// <summary>
    /// Device Entity
    /// </summary>
    public class Device
    {
        /// <summary>
        /// NotSure,just follow this design
        /// </summary>
        public string Ssid;
        /// <summary>
        /// NotSure,just follow this design
        /// </summary>
        public string Sn;

    }
}

namespace BradaTra
{
    /// <summary>
    /// Application Entity
    /// </summary>
    public class App
    {
        /// <summary>
        /// Application'Id,should equals project name.(A-Z a-z)
        /// </summary>
        public string Id;
        /// <summary>
        /// Application'Name
        /// </summary>
        public string Name;
        /// <summary>
        /// Application'Version
        /// </summary>
        public string Version;
    }
}

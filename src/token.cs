namespace BradaTra
{
    /// <summary>
    /// Token Entity
    /// </summary>
    public class Token
    {
        /// <summary>
        /// The unique access token.
        /// </summary>
        public string Value;
        /// <summary>
        /// Just follow this design,because you may use another token like 'wxtoken'.
        /// </summary>
        public string Type;
    }
}

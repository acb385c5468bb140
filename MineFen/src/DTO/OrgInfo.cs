namespace MineFen.DTO
{
    /// <summary>
    /// holds simple information on org
    /// </summary>
    public class OrgInfo
    {
        /// <summary>
        /// org display name
        /// </summary>
        public string OrgName { get; set; } = null!;
        /// <summary>
        /// org id (not urn)
        /// </summary>
        public string OrgId { get; set; } = null!;
    }
}

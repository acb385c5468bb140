using MineFen.DTO;

namespace QualeMex.Models
{
    /// <summary>
    /// Equality and the hash use OrgId only.
    /// </summary>
    internal class VcdOrgModel
    {
        public string OrgName { get; set; }
        public string OrgId { get; set; }

        public static implicit operator OrgInfo(VcdOrgModel orgModel)
        {
            return new OrgInfo
            {
                OrgName = orgModel.OrgName,
                OrgId = orgModel.OrgId,
            };
        }

        public override string ToString()
        {
            return $"OrgName: {OrgName}, OrgId: {OrgId}";
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return IsEqual((VcdOrgModel)obj);
        }

        public bool Equals(VcdOrgModel? other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IsEqual(other);
        }

        private bool IsEqual(VcdOrgModel? other)
        {
            // Keep Equals and GetHashCode on the same field when changing either.
            return string.Equals(OrgId, other.OrgId);
        }

        public override int GetHashCode()
        {
            // Models with a null OrgId compare equal, so they share one hash.
            return OrgId?.GetHashCode() ?? 0;
        }
    }
}

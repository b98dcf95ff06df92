namespace LanreTor.Domain.Enum
{
    using LanreTor.Useful.Enum;

    /// <summary>
    /// Fault Types.
    /// </summary>
    public enum FaultType
    {
        /// <summary>
        /// Value for NoFault
        /// </summary>
        [StringValue("No fault")]
        Nofault = 0,
        /// <summary>
        /// Value for AG
        /// </summary>
        [StringValue("AG")]
        AG = 1,
        /// <summary>
        /// Value for BG
        /// </summary>
        [StringValue("BG")]
        BG = 2,
        /// <summary>
        /// Value for CG
        /// </summary>
        [StringValue("CG")]
        CG = 3,
        /// <summary>
        /// Value for AB
        /// </summary>
        [StringValue("AB")]
        AB = 4,
        /// <summary>
        /// Value for AC
        /// </summary>
        [StringValue("AC")]
        AC = 5,
        /// <summary>
        /// Value for BC
        /// </summary>
        [StringValue("BC")]
        BC = 6,
        /// <summary>
        /// Value for ABG
        /// </summary>
        [StringValue("ABG")]
        ABG = 7,
        /// <summary>
        /// Value for ACG
        /// </summary>
        [StringValue("ACG")]
        ACG = 8,
        /// <summary>
        /// Value for BCG
        /// </summary>
        [StringValue("BCG")]
        BCG = 9,
        /// <summary>
        /// Value for ABC
        /// </summary>
        [StringValue("ABC")]
        ABC = 10
    }
}

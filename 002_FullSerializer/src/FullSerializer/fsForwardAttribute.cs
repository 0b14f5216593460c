using System;

namespace FullSerializer {
    #region Forward Member
    /// <summary>
    /// The forwarded member must be a property that can both be read from and written to.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Interface)]
    public sealed class fsForwardAttribute : System.Attribute {
        /// <summary>
        /// The member to forward to. It must be a property that can be both read and written.
        /// </summary>
        public string MemberName;

        public fsForwardAttribute(string memberName) {
            MemberName = memberName;
        }
    }
    #endregion
}

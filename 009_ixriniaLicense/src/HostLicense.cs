using System.Threading;

namespace ixrinia.License
{
    /// <summary>
    /// The licence of a product licensed by the host: each connection asks the IBM i for a licence
    /// through ixrinia.nlhlm (LicenseAgent, HostLicenseManager). The licence is valid, and its
    /// features are open, only while at least one licence the host granted is held.
    /// </summary>
    public class HostLicense : LicenseBase, IHostLicense
    {
        private int m_Grants;

        public HostLicense(ProductType executingProductType)
            : base(executingProductType)
        {
        }

        /// <summary>
        /// HostLicenseManager counts the licences the host granted for this licence and that are
        /// not released yet.
        /// </summary>
        internal void AddGrant() => Interlocked.Increment(ref m_Grants);

        internal void RemoveGrant() => Interlocked.Decrement(ref m_Grants);

        public override bool IsValid => Volatile.Read(ref m_Grants) > 0;

        public override bool IsEvaluation => false;

        public override bool IsRegistered => false;

        /// <summary>
        /// A host licence always counts as requested (LicenseExtensions.Flags sets REQUESTED|HOST).
        /// </summary>
        public override bool IsRequested => true;

        public override bool IsClientLicense => false;

        public override bool IsHostLicense => true;

        /// <summary>
        /// The host reports an expired licence as a refusal, so a held licence is never expired.
        /// </summary>
        public override bool IsExpired => false;

        public override int DaysUntilExpiry => 0;

        /// <summary>
        /// Licences are requested and released per connection, so the licence itself has nothing
        /// to request or release.
        /// </summary>
        public override void Request()
        {
        }

        public override void Release()
        {
        }

        public override bool Check() => IsValid;

        public override bool IsDesignerLicense => IsValid && base.IsDesignerLicense;
        public override bool IsDeveloperApiLicense => IsValid && base.IsDeveloperApiLicense;
        public override bool Is3270SupportAllowed => IsValid && base.Is3270SupportAllowed;
        public override bool IsDatabaseSupportAllowed => IsValid && base.IsDatabaseSupportAllowed;
        public override bool IsDatabaseBrowsingAllowed => IsValid && base.IsDatabaseBrowsingAllowed;
        public override bool IsDatabaseEditingAllowed => IsValid && base.IsDatabaseEditingAllowed;
        public override bool IsDDESupportAllowed => IsValid && base.IsDDESupportAllowed;
        public override bool IsDLLSupportAllowed => IsValid && base.IsDLLSupportAllowed;
        public override bool IsFTPSupportAllowed => IsValid && base.IsFTPSupportAllowed;
        public override bool IsOfflineSupportAllowed => IsValid && base.IsOfflineSupportAllowed;
        public override bool IsRPCSupportAllowed => IsValid && base.IsRPCSupportAllowed;
        public override bool IsScriptExecutionAllowed => IsValid && base.IsScriptExecutionAllowed;
        public override bool IsScriptEditingAllowed => IsValid && base.IsScriptEditingAllowed;
        public override bool IsWebServiceSupportAllowed => IsValid && base.IsWebServiceSupportAllowed;
        public override bool IsWebServiceBrowsingAllowed => IsValid && base.IsWebServiceBrowsingAllowed;
        public override bool IsWebServiceEditingAllowed => IsValid && base.IsWebServiceEditingAllowed;
        public override bool IsTransactionEditingAllowed => IsValid && base.IsTransactionEditingAllowed;
    }
}

namespace Intuit.Jalrato.Foundations.Portability.Security {
    using System;
    using System.Security.Claims;
    using System.Threading;

    /// <summary>
    /// The principal the current thread runs as, read from .NET's Thread.CurrentPrincipal.
    /// </summary>
    public sealed class SpcfPrincipal {

        /// <summary>
        /// The claim type that carries the id of the principal's realm.
        /// </summary>
        private const String RealmIdClaimType = "RealmId";

        private readonly ClaimsPrincipal mPrincipal;

        private SpcfPrincipal(ClaimsPrincipal principal)
        {
            mPrincipal = principal;
        }

        /// <summary>
        /// The current principal, or null if the thread has none.
        /// </summary>
        public static SpcfPrincipal Current {
            get
            {
                ClaimsPrincipal principal = Thread.CurrentPrincipal as ClaimsPrincipal;
                return principal == null ? null : new SpcfPrincipal(principal);
            }
        }

        /// <summary>
        /// The realm named by the principal's "RealmId" claim, or null if it has none.
        /// </summary>
        public SpcfRealm CurrentRealm {
            get
            {
                Claim claim = mPrincipal.FindFirst(RealmIdClaimType);
                return claim == null ? null : new SpcfRealm(claim.Value);
            }
        }
    }

    /// <summary>
    /// The realm, or tenant, a principal belongs to.
    /// </summary>
    public sealed class SpcfRealm {

        private readonly String mRealmId;

        internal SpcfRealm(String realmId)
        {
            mRealmId = realmId;
        }

        public String RealmId {
            get { return mRealmId; }
        }
    }
}

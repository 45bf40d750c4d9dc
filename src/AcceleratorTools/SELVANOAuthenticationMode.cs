using System.ServiceModel.Security;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Specifies the kind of authentication used by the WCF contract.
    /// </summary>
    public enum SELVANOAuthenticationMode
    {
        /// <summary>
        /// password logs in with the username and password unless a session id is already given;
        /// passedsession requires a session id; windows makes no login call here.
        /// </summary>
        password, windows, passedsession
    }
    
    /// <summary>
    /// The type of WCF security:
    /// none = no security. Mainly used for testing and needs appropriate end point configuration
    /// but not suitable for production use.
    /// message = A sequence of WS-Security protocols. No transports have been defined.
    /// Only public-key certificates (requiring PKI service) and SAML tokens are supported.
    /// This binding does not support user names or Windows tokens. Mainly for special uses.
    /// transport = Internet HTTPS transport. No WS-Security messaging is supported. 
    /// Recommended service configuration on intranet or firewalled environment.
    /// transportWithMessageCredential = HTTPS transport with WS-Security client credential handling by message.
    /// Recommended service configuration on Internet environment.
    /// </summary>
    public enum WCFSecurityMode
    {
        /// <summary>
        /// notconfigured leaves the binding's security mode exactly as it is set in the
        /// configuration file.
        /// </summary>
        none, message, transport, transportwithmessagecredential, notconfigured
    }
}

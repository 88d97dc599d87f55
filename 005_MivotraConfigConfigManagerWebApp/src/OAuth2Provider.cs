/*
 * Turns an IOAuth2 configuration into the host library's OAuth2Provider model, built once in the
 * constructor and returned by every GetOAuth2Provider call. The callback browser subscribes to the
 * IOAuth2 OnResponse event and passes each response string to SetCallbackResult, inherited from
 * SystemBrowser. If building the model fails, the browser is disposed to detach its event handler
 * before the exception propagates.
 */
using System;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Services;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Microsoft.Extensions.Logging;

namespace Mivotra.Config.ConfigManager.WebAppsHost
{
    internal class OAuth2Provider : IOAuth2Provider
    {
        #region Private variables

        private ILogger m_logger;
        private Ixdalin.Trs.WebApp.Host.Models.OAuth2Provider m_provider;

        #endregion Private variables

        #region Constructor

        public OAuth2Provider(IOAuth2 oauth2, ILoggerProvider loggerProvider)
        {
            m_logger = loggerProvider.CreateLogger(typeof(OAuth2Provider).FullName);
            
            m_logger.LogInformation($"OAuth2Provider created - ProviderId: {oauth2.ProviderId}, Authority: {oauth2.Authority}, ClientID: {oauth2.ClientID}, Scopes: {oauth2.Scopes}, RedirectUri: {oauth2.RedirectUri}");
            
            OAuth2CallbackBrowser callbackBrowser = null;
            try
            {
                // The browser is created first because the model takes it as an argument. If the
                // model constructor or new Uri throws, for example a UriFormatException for a
                // malformed RedirectUri, the catch below disposes it.
                callbackBrowser = new OAuth2CallbackBrowser(oauth2, m_logger);
                m_provider = new Ixdalin.Trs.WebApp.Host.Models.OAuth2Provider(
                    oauth2.ProviderId,
                    oauth2.Authority,
                    oauth2.ClientID,
                    oauth2.Scopes,
                    callbackBrowser,
                    new Uri(oauth2.RedirectUri));
                
                m_logger.LogInformation($"OAuth2Provider initialized successfully for ProviderId: {oauth2.ProviderId}");
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, $"OAuth2Provider initialization failed for ProviderId: {oauth2.ProviderId}");
                // The null-conditional call covers the case where the browser constructor itself
                // threw and the variable is still null.
                callbackBrowser?.Dispose();
                throw;
            }
        }

        #endregion Constructor

        #region IOAuth2Provider

        /// <summary>
        /// The browser argument appears only in the log line; the model built in the constructor is
        /// returned every time.
        /// </summary>
        public Ixdalin.Trs.WebApp.Host.Models.OAuth2Provider GetOAuth2Provider(ICallbackBrowser browser)
        {
            m_logger.LogDebug($"GetOAuth2Provider called - HasBrowser: {browser != null}, ProviderId: {m_provider?.ProviderId}");
            return m_provider;
        }

        #endregion IOAuth2Provider
    }

    /// <summary>
    /// Its event subscription lasts from construction until Dispose, which removes the handler it
    /// added.
    /// </summary>
    internal class OAuth2CallbackBrowser : SystemBrowser, IDisposable
    {
        private IOAuth2 m_oauth2;
        private ILogger m_logger;

        public OAuth2CallbackBrowser(IOAuth2 oauth2, ILogger logger)
        {
            m_oauth2 = oauth2 ?? throw new ArgumentNullException(nameof(oauth2));
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            m_logger.LogInformation($"OAuth2CallbackBrowser created for ProviderId: {oauth2.ProviderId}");
            
            oauth2.OnResponse += Oauth2_OnResponse;
            
            m_logger.LogDebug("OAuth2CallbackBrowser subscribed to OnResponse event");
        }

        private void Oauth2_OnResponse(object sender, string e)
        {
            m_logger.LogDebug($"OAuth2CallbackBrowser received response - Sender: {sender?.GetType().Name}, ResponseLength: {e?.Length ?? 0}");
            
            try
            {
                SetCallbackResult(e);
                m_logger.LogInformation("OAuth2CallbackBrowser callback result set successfully");
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, "OAuth2CallbackBrowser SetCallbackResult failed");
                // After logging, the exception is rethrown to the code that raised OnResponse.
                throw;
            }
        }

        public void Dispose()
        {
            m_logger.LogInformation($"OAuth2CallbackBrowser disposing for ProviderId: {m_oauth2?.ProviderId}");
            
            if (m_oauth2 != null)
            {
                // Removing the same handler method added in the constructor stops further
                // responses reaching this instance.
                m_oauth2.OnResponse -= Oauth2_OnResponse;
                m_logger.LogDebug("OAuth2CallbackBrowser unsubscribed from OnResponse event");
            }
        }
    }
}

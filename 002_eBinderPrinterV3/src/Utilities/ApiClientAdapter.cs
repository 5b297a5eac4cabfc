/*
 * Exposes ApiClient through IApiClientAdapter. Instantiate creates the wrapped client from an
 * authentication provider, and the properties, the event and the API methods forward to that
 * client unchanged. Those members read _apiClient, which stays null until Instantiate runs, so
 * Instantiate must come first. The two provider factories never touch _apiClient, so a caller can
 * build a provider with them and then pass it to Instantiate.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using eBinderPrinterV3.Interfaces;

namespace eBinderPrinterV3.Utilities
{
    public class ApiClientAdapter : IApiClientAdapter
    {
        /// <summary>
        /// This field is null until Instantiate runs and is replaced on every later call.
        /// </summary>
        private ApiClient _apiClient;
        public string UserFirstName => _apiClient.UserFirstName;
        /// <summary>
        /// Handlers attach to whichever client is current when they are added. After a new
        /// Instantiate call they stay on the old client, and remove acts on the new one.
        /// </summary>
        public event EventHandler AuthenticationFailed
        {
            add => _apiClient.AuthenticationFailed += value;
            remove => _apiClient.AuthenticationFailed -= value;
        }
        public bool IsAuthenticated => _apiClient.IsAuthenticated;
        public string UserLastName => _apiClient.UserLastName;
        /// <summary>
        /// Each call discards the previous client together with its authentication state and event
        /// subscriptions.
        /// </summary>
        public void Instantiate(IAuthenticationProvider authentifcationProvider)
        {
            _apiClient = new ApiClient(authentifcationProvider);
        }

        /// <summary>
        /// Both include flags default to false and are passed through unchanged.
        /// </summary>
        public ResponseBrowse BrowseBinder(string teamId, string binderId, bool includeDocs = false, bool includeDecorations = false)
        {
            return _apiClient.BrowseBinder(teamId, binderId, includeDocs, includeDecorations);
        }

        public ResponseBrowse BrowseFolder(string teamId, string folderId, bool includeDocs = false, bool includeDecorations = false)
        {
            return _apiClient.BrowseFolder(teamId, folderId, includeDocs, includeDecorations);
        }

        public ResponseGetBinders GetBinders(string teamId)
        {
            return _apiClient.GetBinders(teamId);
        }

        public ResponseGetCurrentUser GetCurrentUser()
        {
            return _apiClient.GetCurrentUser();
        }

        public ResponseGetTeams GetTeams()
        {
            return _apiClient.GetTeams();
        }

        public ResponseUploadDocument UploadDocument(string teamId, string binderId, string folderId, string documentId, string fileName, string documentTitle, byte[] buffer, string importedVia)
        {
            return _apiClient.UploadDocument(teamId, binderId, folderId, documentId, fileName, documentTitle, buffer, importedVia);
        }

        public ResponseGetIdentityProvider GetIdentityProvider(string email)
        {
            return _apiClient.GetIdentityProvider(email);
        }

        public IAuthenticationProvider GetNoOpAuthenticationProvider(string url)
        {
            // This factory works before or after Instantiate, since it builds a new provider
            // without reading _apiClient.
            return new NoOpAuthenticationProvider(url);
        }

        public IAuthenticationProvider GetAccessTokenAuthenticationProvider(string url, string username, string token)
        {
            return new AccessTokenAuthenticationProvider(url, username, token, 0);
        }

        public ResponseUpdateDocuments UpdateDocumentsPIIFlag(List<string> documentIds, bool hasPHI)
        {
            return _apiClient.UpdateDocumentsPIIFlag(documentIds, hasPHI);
        }
    }
}

/*
 * Describes the client for the eBinder web API: user details and authentication state, team,
 * binder and folder browsing, document upload and flagging documents as containing PHI.
 * Instantiate takes an authentication provider, which the two provider factory methods can produce
 * from a URL, either without credentials or from a username and access token.
 */
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Models;
using System;
using System.Collections.Generic;

namespace eBinderPrinterV3.Interfaces
{
    public interface IApiClientAdapter
    {
        string UserFirstName { get; }

        bool IsAuthenticated { get; }

        string UserLastName { get; }

        event EventHandler AuthenticationFailed;

        void Instantiate(IAuthenticationProvider authentifcationProvider);
        ResponseGetCurrentUser GetCurrentUser();
        ResponseUploadDocument UploadDocument(string teamId, string binderId, string folderId, string documentId, string fileName, string documentTitle, byte[] buffer, string importedVia);
        ResponseGetTeams GetTeams();
        ResponseGetBinders GetBinders(string teamId);
        /// <summary>
        /// Documents and decorations are left out of browse results unless requested.
        /// </summary>
        ResponseBrowse BrowseBinder(string teamId, string binderId, bool includeDocs = false, bool includeDecorations = false);
        ResponseBrowse BrowseFolder(string teamId, string folderId, bool includeDocs = false, bool includeDecorations = false);
        ResponseGetIdentityProvider GetIdentityProvider(string email);

        IAuthenticationProvider GetNoOpAuthenticationProvider(string url);

        IAuthenticationProvider GetAccessTokenAuthenticationProvider(string url, string username, string token);

        ResponseUpdateDocuments UpdateDocumentsPIIFlag(List<string> documentIds, bool hasPHI);
    }
}

/*
 * Keeps each online service's saved login accounts as one JSON list in a user-scoped secured
 * configuration entry, whose key comes from InstallSettings for that service. Reads go through the
 * private GetAccountList, which decodes the entry into CredentialAccount records and can strip
 * their password and refresh token. Writes go through EncryptAndUpdateAccountList, which
 * serializes the whole list back under the current key. Updates and removals read the full list
 * with secrets, change it in memory, rewrite it, then clear the secrets from the records. Insert,
 * update and delete counts go to ApplicationStatistics, and reads for Steam always give an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Ixviro.Core;
using System.Security.Cryptography;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Serializers;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration.Tools
{
    public static class CredentialManager
    {
        /// <summary>
        /// Sums the per-service counts over every OnlineServices value; Steam adds 0 because its
        /// read returns an empty list.
        /// </summary>
        public static int GetAccountCount()
        {
            int count = 0;
            foreach (OnlineServices serv in typeof(OnlineServices).GetEnumValues())
                count += CredentialManager.GetAccountCount(serv);
            return count;
        }

        /// <summary>
        /// Loads the list without secrets, so only logins and display data are decrypted into
        /// records before counting.
        /// </summary>
        public static int GetAccountCount(OnlineServices service)
        {
            return CredentialManager.GetAccountList(service, false, null).Count;
        }

        /// <summary>
        /// With withSensibleData false the records hold no password or token, so GetAuthData
        /// returns UserAuthData whose Password and OAuthRefreshToken are null.
        /// </summary>
        public static IList<UserAuthData> GetAccountList(OnlineServices service, bool withSensibleData)
        {
            IList<CredentialManager.CredentialAccount> credentialAccountList = CredentialManager.GetAccountList(service, withSensibleData, null);
            List<UserAuthData> userAuthDataList = new List<UserAuthData>();
            foreach (CredentialManager.CredentialAccount credentialAccount in credentialAccountList)
                userAuthDataList.Add(credentialAccount.GetAuthData());
            return userAuthDataList;
        }

        public static UserAuthData GetAccount(OnlineServices service, string login, bool withSensibleData)
        {
            // Matching is an exact, case-sensitive comparison of Login. Records that do not match
            // have their secrets cleared inside GetAccountList.
            CredentialManager.CredentialAccount credentialAccount = Enumerable.FirstOrDefault<CredentialManager.CredentialAccount>(CredentialManager.GetAccountList(service, withSensibleData, x => x.Login == login));
            if (credentialAccount == null)
                return null;
            UserAuthData authData = credentialAccount.GetAuthData();
            // GetAuthData has already copied the secrets into new SecureString objects, so
            // clearing the record leaves the returned data intact.
            credentialAccount.TakeOutSensibleData();
            return authData;
        }

        public static void AddOrUpdateAccount(OnlineServices service, UserAuthData authData)
        {
            IList<CredentialManager.CredentialAccount> accountList;
            CredentialManager.CredentialAccount addOrUpdateAccount;
            if (authData == null)
                throw new InvalidArgumentException("authData", "param.null");
            if (string.IsNullOrEmpty(authData.Login))
                throw new InvalidArgumentException("authData.Login", "param.null");
            // The list is read with secrets because it is written back whole; without them every
            // other account would lose its stored password and token.
            accountList = CredentialManager.GetAccountList(service, true, null);
            addOrUpdateAccount = Enumerable.FirstOrDefault<CredentialManager.CredentialAccount>(Enumerable.Where<CredentialManager.CredentialAccount>(accountList, x => x.Login == authData.Login));
            if (addOrUpdateAccount == null)
            {
                // A new account needs a non-empty password; a refresh token alone is not enough to
                // create one.
                if (authData.Password == null || authData.Password.Length == 0)
                    throw new InvalidArgumentException("authData.Password", "param.null");
                accountList.Add(new CredentialManager.CredentialAccount(authData));
            }
            else
            {
                // On update, only non-empty incoming fields overwrite stored ones, so a caller can
                // change the display name without resending the password.
                if (!string.IsNullOrEmpty(authData.DisplayName))
                    addOrUpdateAccount.DisplayName = authData.DisplayName;
                if (!string.IsNullOrEmpty(authData.ProfileImagePath))
                    addOrUpdateAccount.ProfileImagePath = authData.ProfileImagePath;
                if (authData.Password != null && authData.Password.Length > 0)
                    addOrUpdateAccount.Password = CryptographyUtils.GetValue(authData.Password);
                if (authData.OAuthRefreshToken != null && authData.OAuthRefreshToken.Length > 0)
                    addOrUpdateAccount.OAuthRefreshToken = CryptographyUtils.GetValue(authData.OAuthRefreshToken);
            }
            // Every account is rewritten, not just the changed one. Afterwards the plain-text
            // secrets are nulled and the list emptied, so they stay in memory no longer than
            // needed.
            CredentialManager.EncryptAndUpdateAccountList(service, accountList);
            foreach (CredentialManager.CredentialAccount credentialAccount in accountList)
                credentialAccount.TakeOutSensibleData();
            accountList.Clear();
            // The callback tests the captured addOrUpdateAccount: null means a new record was
            // appended, so it counts an insert, otherwise an update.
            ApplicationStatistics.Update((Action<IStatsSavedAccountsRequestDataV3>)(sa =>
            {
                if (addOrUpdateAccount == null)
                    sa.SavedAccounts.InsertCount = sa.SavedAccounts.InsertCount + 1;
                else
                    sa.SavedAccounts.UpdateCount = sa.SavedAccounts.UpdateCount + 1;
            }));
        }

        public static bool RemoveAccount(OnlineServices service, string login)
        {
            WrappedErrorException wrappedErrorException = null;
            bool removed = false;
            try
            {
                IList<CredentialManager.CredentialAccount> accountList = CredentialManager.GetAccountList(service, true, null);
                // The probe record carries only Login. List.Remove finds the stored entry through
                // IEquatable Equals, which compares Login alone.
                removed = accountList.Remove(new CredentialManager.CredentialAccount() { Login = login });
                if (removed)
                {
                    // The list is rewritten and the delete counted only when a record matched; an
                    // unknown login leaves storage untouched and returns false.
                    ApplicationStatistics.Update((Action<IStatsSavedAccountsRequestDataV3>)(sa => sa.SavedAccounts.DeleteCount = sa.SavedAccounts.DeleteCount + 1));
                    CredentialManager.EncryptAndUpdateAccountList(service, accountList);
                }
                using (IEnumerator<CredentialManager.CredentialAccount> enumerator = accountList.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                        enumerator.Current.TakeOutSensibleData();
                }
                accountList.Clear();
            }
            catch (CryptographicException)
            {
                // A decryption failure is logged only as information, and the method returns false
                // unless the removal had already succeeded.
                Tracer.Info("msg.security.decrypt_fail_config_reset");
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped and logged instead of thrown, so callers only see
                // the returned flag.
                wrappedErrorException = new WrappedErrorException("err.security", string.Format("err.security.service_{0}", login, service), ex);
                Tracer.Error("err.security.remove_fail", wrappedErrorException, false);
            }
            return removed;
        }

        /// <summary>
        /// Removes every account of one service by overwriting its entry with an empty JSON list.
        /// </summary>
        public static void RemoveAccounts(OnlineServices service)
        {
            // The callback adds the number of stored accounts, read through GetAccountCount, to
            // DeleteCount rather than adding one.
            ApplicationStatistics.Update((Action<IStatsSavedAccountsRequestDataV3>)(sa => sa.SavedAccounts.DeleteCount = sa.SavedAccounts.DeleteCount + CredentialManager.GetAccountCount(service)));
            CredentialManager.EncryptAndUpdateAccountList(service, new List<CredentialManager.CredentialAccount>());
        }

        /// <summary>
        /// Shared reader for all public methods. When withSensibleData is false, secrets are
        /// cleared before the filter runs, so a filter cannot test them. Records the filter rejects
        /// are also cleared and dropped.
        /// </summary>
        private static IList<CredentialManager.CredentialAccount> GetAccountList(OnlineServices service, bool withSensibleData, Predicate<CredentialManager.CredentialAccount> filter = null)
        {
            List<CredentialManager.CredentialAccount> credentialAccountList = new List<CredentialManager.CredentialAccount>();
            // Steam returns at once, before any key lookup or configuration access.
            if (service == OnlineServices.Steam)
                return credentialAccountList;
            SecureString secureString = null;
            try
            {
                string legacyKey = InstallSettings.GetKeyFromService(service, true);
                string currentKey = InstallSettings.GetKeyFromService(service, false);
                // The stored entry is read through RenameUserSecuredEntry with both the legacy and
                // the current key. A null result means no stored list and yields an empty list.
                secureString = ConfigurationManager.RenameUserSecuredEntry(legacyKey, currentKey, UserEntryScopes.User);
                if (secureString != null)
                {
                    // The SecureString is turned into a plain JSON string here; an empty value
                    // also yields an empty list.
                    string json = CryptographyUtils.GetValue(secureString);
                    if (!string.IsNullOrEmpty(json))
                    {
                        List<CredentialManager.CredentialAccount> accList = json.JSonDeserialize<List<CredentialManager.CredentialAccount>>();
                        int accIndex = 0;
                        while (accIndex < accList.Count)
                        {
                            CredentialManager.CredentialAccount credentialAccount = accList[accIndex];
                            if (!withSensibleData)
                                credentialAccount.TakeOutSensibleData();
                            if (filter == null || filter(credentialAccount))
                                credentialAccountList.Add(credentialAccount);
                            else
                                credentialAccount.TakeOutSensibleData();
                            ++accIndex;
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                // On a decryption failure the method returns whatever was collected before it,
                // which is empty when the failure comes before deserialization.
                Tracer.Info("msg.security.decrypt_fail_config_reset");
            }
            catch (Exception ex)
            {
                // The failure is logged with the service in the message. Whether it is rethrown
                // depends on withSensibleData, as below.
                Tracer.Error("err.security.retrieve_fail", new WrappedErrorException("err.security", string.Format("err.security.service_{0}", service), ex), false);
                // AddOrUpdateAccount and RemoveAccount read the list with its secrets and write it
                // back: an empty one would replace every saved account, so the error goes on.
                if (withSensibleData)
                    throw;
            }
            finally
            {
                // The decrypted entry is disposed whether reading succeeded or failed.
                if (secureString != null)
                    secureString.Dispose();
            }
            return credentialAccountList;
        }

        /// <summary>
        /// Writes the full list as JSON without metadata under the current service key. A null list
        /// is stored as an empty one.
        /// </summary>
        private static void EncryptAndUpdateAccountList(OnlineServices service, IList<CredentialManager.CredentialAccount> accountList)
        {
            string keyFromService = InstallSettings.GetKeyFromService(service, false);
            // With no current key for the service nothing is written, and the method returns
            // without error.
            if (string.IsNullOrEmpty(keyFromService))
                return;
            // The JSON includes Password and OAuthRefreshToken as plain strings, so the list
            // passed in must still hold them unless they are meant to be erased.
            SecureString secureString = CryptographyUtils.ToSecureString(SerializationExtensions.JSonSerialize(accountList ?? new List<CredentialManager.CredentialAccount>(), JSonSerializeOptions.NoMeta));
            try
            {
                ConfigurationManager.SetUserSecuredEntry(keyFromService, secureString, UserEntryScopes.User);
            }
            finally
            {
                if (secureString != null)
                    secureString.Dispose();
            }
        }

        /// <summary>
        /// In-memory and serialized form of one saved account. Secrets are held as plain strings
        /// here and turned into SecureString only when handed out. Identity is the Login alone.
        /// </summary>
        private class CredentialAccount : IEquatable<CredentialManager.CredentialAccount>
        {
            public string Login { get; set; }

            public string Password { get; set; }

            public string DisplayName { get; set; }

            public string ProfileImagePath { get; set; }

            public string OAuthRefreshToken { get; set; }

            public CredentialAccount()
            {
            }

            /// <summary>
            /// A null authData leaves every property null. Secrets are copied out of their
            /// SecureString; display fields are taken as given.
            /// </summary>
            public CredentialAccount(UserAuthData authData)
            {
                if (authData == null)
                    return;
                this.Login = authData.Login;
                this.DisplayName = authData.DisplayName;
                this.ProfileImagePath = authData.ProfileImagePath;
                this.Password = authData.Password == null ? null : CredentialManager.CredentialAccount.GetValue(authData.Password);
                this.OAuthRefreshToken = authData.OAuthRefreshToken == null ? null : CredentialManager.CredentialAccount.GetValue(authData.OAuthRefreshToken);
            }

            /// <summary>
            /// Empty stored secrets come back as null rather than as empty SecureString objects.
            /// </summary>
            public UserAuthData GetAuthData()
            {
                return new UserAuthData()
                {
                    Login = this.Login,
                    Password = !CredentialManager.CredentialAccount.IsNullOrEmpty(this.Password) ? CredentialManager.CredentialAccount.ToSecureString(this.Password) : null,
                    DisplayName = this.DisplayName,
                    ProfileImagePath = this.ProfileImagePath,
                    OAuthRefreshToken = !CredentialManager.CredentialAccount.IsNullOrEmpty(this.OAuthRefreshToken) ? CredentialManager.CredentialAccount.ToSecureString(this.OAuthRefreshToken) : null
                };
            }

            /// <summary>
            /// Nulls only the two secret fields; Login, DisplayName and ProfileImagePath stay, so
            /// stripped records can still be counted and shown.
            /// </summary>
            public void TakeOutSensibleData()
            {
                this.Password = null;
                this.OAuthRefreshToken = null;
            }

            /// <summary>
            /// Two records are equal when their logins match exactly; null logins are equal to each
            /// other.
            /// </summary>
            public bool Equals(CredentialManager.CredentialAccount other)
            {
                return other != null && CredentialManager.CredentialAccount.Equals(other.Login, this.Login);
            }

            /// <summary>
            /// Hashes Login with a null login treated as an empty string, so the hash stays
            /// consistent with Equals for List and set lookups.
            /// </summary>
            public override int GetHashCode()
            {
                return CredentialManager.CredentialAccount.GetHashCode(this.Login ?? "");
            }
            private static string GetValue(SecureString f)
            {
                return CryptographyUtils.GetValue(f);
            }
            private static bool IsNullOrEmpty(string f)
            {
                return string.IsNullOrEmpty(f);
            }
            private static SecureString ToSecureString(string f)
            {
                return CryptographyUtils.ToSecureString(f);
            }
            private static bool Equals(string f, string o)
            {
                return f == o;
            }
            private static int GetHashCode(object f)
            {
                return f.GetHashCode();
            }
        }
    }
}

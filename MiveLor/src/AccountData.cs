/*
 * Holds one named account for user settings. ID, Key and ExtData are kept only as machine-scoped
 * encrypted Base64 text, and each getter decrypts on every call. The public Encrypted properties
 * let XML serialization save and restore the ciphertext, and IsSameAccount compares the decrypted
 * values with a live IAccount.
 */
using System;
using CalmeLix;

namespace MiveLor
{
    /// <summary>
    /// ユーザー設定に保存する名前付きアカウント情報
    /// ID / Key / ExtData は暗号化して保持する (XML シリアライズされる)
    /// </summary>
    [Serializable]
    public class AccountData
    {
        public string Name { get; set; } = "";

        public AccountTypes Type { get; set; }

        public string EncryptedID { get; set; } = "";

        public string EncryptedKey { get; set; } = "";

        public string EncryptedExtData { get; set; } = "";

        public void SetID(string id) => EncryptedID = Functions.Encrypt(id);

        public void SetKey(string key) => EncryptedKey = Functions.Encrypt(key);

        public void SetExtData(string extdata) => EncryptedExtData = Functions.Encrypt(extdata);

        public string GetID() => Functions.Decrypt(EncryptedID);

        public string GetKey() => Functions.Decrypt(EncryptedKey);

        public string GetExtData() => Functions.Decrypt(EncryptedExtData);

        /// <summary>
        /// Box のトークンの GUID (ID に保持)。空ならば null
        /// </summary>
        public Guid? GetGuid()
        {
            string id = GetID();
            // A non-empty ID that is not in GUID format throws FormatException.
            return string.IsNullOrEmpty(id) ? (Guid?)null : new Guid(id);
        }

        /// <summary>
        /// 同じ接続情報のアカウントか
        /// </summary>
        public bool IsSameAccount(IAccount account)
        {
            // Null fields on the IAccount count as "", which matches the "" that Decrypt returns
            // for an unset value.
            return account != null
                && Type == account.Type
                && GetID() == (account.ID ?? "")
                && GetKey() == (account.Key ?? "")
                && GetExtData() == (account.ExtData ?? "");
        }
    }
}

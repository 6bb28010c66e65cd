/*
 * Holds OAuth2 access and refresh tokens with their update times, storing the token strings as
 * returned by Functions.Encrypt and passing them through Functions.Decrypt on read. A token
 * round-trips through a tab-separated record built by ToString("Registory") and parsed by the
 * string constructor; that record carries the stored encrypted form. OAuth2TokenInfo pairs a token
 * with a Guid and packs both into bytes; Deserialization must read fields in the same order
 * Serialization writes them. TokenInfoUpdateEventArgs carries a Guid and the kind of change made
 * to that token.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace CalmeLix
{
    /// <summary>
    /// OAuth2認証情報構造体
    /// </summary>
    [Serializable]
    public struct OAuth2Token
    {
        /// <summary>
        /// The format has whole seconds only and a two-digit year, so record timestamps lose
        /// sub-second precision.
        /// </summary>
        const string DateTimeFormat = "yyMMddHHmmss";

        //　アクセストークン
        private string _AccessToken { get; set;}
        public string AccessToken {
            get {
                // The stored field stays encrypted, and each read decrypts it again.
                return Functions.Decrypt(_AccessToken);
            }
        }

        //　リフレッシュトークン
        private string _RefreshToken { get; set; }
        public string RefreshToken {
            get {
                return Functions.Decrypt(_RefreshToken);
            }
        }

        // アクセストークン最終更新日時
        public DateTime LastAccessTime { get; set; }

        // リフレッシュトークン最終更新日時
        public DateTime LastRefreshTime { get; set; }

        // 情報が登録されているか
        public bool IsReady { 
            get { 
                // Readiness is judged on the stored encrypted field, not on the decrypted value.
                return (string.IsNullOrEmpty(_AccessToken) == false);
            }
        }

        // コンストラクター
        public OAuth2Token(string access, string refresh, DateTime? accesstime = null, DateTime? refreshtime = null)
        {
            _AccessToken = Functions.Encrypt(access);
            _RefreshToken = Functions.Encrypt(refresh);
            if (accesstime == null) accesstime = DateTime.Now;
            // When both times are omitted, they share one DateTime.Now value, since the refresh
            // time copies the access time.
            if (refreshtime == null) refreshtime = accesstime;
            LastAccessTime = accesstime.Value;
            LastRefreshTime = refreshtime.Value;
        }

        // レジストリ文字列からトークンを作成するコンストラクター
        public OAuth2Token(string regstring)
        {
            // These defaults remain if the record is empty, does not have five fields, or has a
            // version field other than "0".
            _AccessToken = "";
            _RefreshToken = "";
            LastAccessTime = DateTime.Now;
            LastRefreshTime = DateTime.Now;
            if (!string.IsNullOrEmpty(regstring))
            {
                string[] regItems = regstring.Split('\t');
                if (regItems.Count() == 5)
                {
                    if (regItems[0] == "0") { 
                        // Record values are stored as they are, without Encrypt, because the
                        // record already holds the encrypted form.
                        _AccessToken = regItems[1];
                        _RefreshToken = regItems[2];
                        // ParseExact throws FormatException on a malformed timestamp, and the
                        // exception reaches the caller.
                        LastAccessTime = DateTime.ParseExact(regItems[3], DateTimeFormat, null);
                        LastRefreshTime = DateTime.ParseExact(regItems[4], DateTimeFormat, null);
                    }
                }
            }
        }

        // 情報を初期化
        public void Clear()
        {
            _AccessToken = "";
            _RefreshToken = "";
            // Cleared times become DateTime.MinValue, unlike the string constructor, which uses
            // DateTime.Now.
            LastAccessTime = default(DateTime);
            LastRefreshTime = default(DateTime);
        }

        // 文字列を出力
        public string ToString(string type = null)
        {
            string outputString = "";
            if (type != null)
            {
                // Any type other than "Registory", including null, returns an empty string.
                if (type == "Registory")
                {
                    // レジストリへ保存する関数
                    outputString = "0" + "\t" + 
                        _AccessToken + "\t" + 
                           _RefreshToken + "\t" + 
                              LastAccessTime.ToString(DateTimeFormat) + "\t" +
                                  LastRefreshTime.ToString(DateTimeFormat);
                }
            }

            return outputString;
        }

        // 先頭5文字を取得
        public string AccessTokenDisplayText
        {
            get
            {
                // This needs a decrypted token of at least five characters; a shorter one makes
                // Substring throw.
                return AccessToken.Substring(0, 5) + "....";
            }
        }

        // トークンが適合するかチェック
        public bool EqualToken(OAuth2Token token)
        {
            // The stored encrypted strings are compared directly, and the timestamps are ignored.
            return (_AccessToken == token._AccessToken && _RefreshToken == token._RefreshToken);
        }
    }

    /// <summary>
    /// OAuth2情報構造体
    /// </summary>
    [Serializable]
    public struct OAuth2TokenInfo
    {
        public Guid _Guid;
        public OAuth2Token _Token;

        public Guid Guid
        {
            get
            {
                return _Guid;
            }
        }

        /// <summary>
        /// OAuth2TokenInfo is a struct, so this getter returns a copy; changes made through it are
        /// lost, which is why UpdateAccessTime writes to _Token directly.
        /// </summary>
        public OAuth2Token Token
        {
            get
            {
                return _Token;
            }
        }

        public OAuth2TokenInfo(Guid guid, OAuth2Token token)
        {
            _Guid = guid;
            _Token = token;
        }

        public OAuth2TokenInfo(string guid, string regstring)
        {
            // new Guid throws FormatException if the string is not a valid GUID.
            _Guid = new Guid(guid);
            _Token = new OAuth2Token(regstring);
        }

        public void Clear()
        {
            _Guid = new Guid();
            // Clear is called on the field itself, not on the Token property, so the change
            // sticks.
            _Token.Clear();
        }

        public void UpdateAccessTime()
        {
            _Token.LastAccessTime = DateTime.Now;
        }

        /// <summary>
        /// The byte layout is 16 GUID bytes, a length-prefixed UTF-8 record string, then two Int64
        /// values from ToBinary.
        /// </summary>
        public byte[] Serialization()
        {
            byte[] byteData = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // With leaveOpen set to true, disposing the writer flushes it but keeps
                // memoryStream open for ToArray.
                using (BinaryWriter writer = new BinaryWriter(memoryStream, Encoding.UTF8, true))
                {
                    writer.Write(_Guid.ToByteArray());
                    writer.Write(_Token.ToString("Registory"));
                    writer.Write(_Token.LastAccessTime.ToBinary());
                    writer.Write(_Token.LastRefreshTime.ToBinary());
                }
                byteData = memoryStream.ToArray();
            }
            return byteData;
        }

        /// <summary>
        /// On success the result always has a value; short or malformed buffers raise exceptions
        /// from the reader or the parsers instead of returning null.
        /// </summary>
        static public OAuth2TokenInfo? Deserialization(byte[] buffer)
        {
            OAuth2TokenInfo? info = null;
            using (MemoryStream memoryStream = new MemoryStream(buffer))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream, Encoding.UTF8))
                {
                    Guid guid = new Guid(reader.ReadBytes(16));
                    OAuth2Token token = new OAuth2Token(reader.ReadString());
                    // These full-precision times overwrite the whole-second times parsed from the
                    // record string.
                    token.LastAccessTime = DateTime.FromBinary(reader.ReadInt64());
                    token.LastRefreshTime = DateTime.FromBinary(reader.ReadInt64());
                    info = new OAuth2TokenInfo(guid, token);
                }
            }
            return info;
        }
    }

    /// <summary>
    /// トークン情報更新イベント情報
    /// </summary>
    public class TokenInfoUpdateEventArgs : EventArgs
    {
        public Guid Guid;
        public enum Types
        {
            UPDATE,     // トークン情報がアップデートされた
            REMOVE,     // トークン情報が削除された
            ACCESSTIME, // アクセストークンの有効時間を更新
            REFRESH     // リフレッシュ
        };
        public Types UpdateType;
        public TokenInfoUpdateEventArgs(Guid guid, Types type)
        {
            Guid = guid;
            UpdateType = type;
        }
        /// <summary>
        /// With no arguments, the empty Guid and REFRESH are used.
        /// </summary>
        public TokenInfoUpdateEventArgs()
        {
            Guid = new Guid();
            UpdateType = Types.REFRESH;
        }
    }
}

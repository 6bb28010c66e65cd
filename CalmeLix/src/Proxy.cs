/*
 * Sets the process-wide WebRequest default proxy from the account settings. It clears the proxy
 * when it is disabled or incomplete, and attaches credentials only when authentication is on and
 * both user and password are present.
 */
using System.Net;

namespace CalmeLix
{
    public class Proxy
    {
        /// <summary>
        /// プロキシ設定を行います
        /// </summary>
        /// <param name="settings">アカウントの設定情報</param>
        public static void SetDefaultProxy(CommonSettings settings)
        {
            // デフォルトプロキシを登録してIExplorerプロキシのURL検索を止める
            if (!settings.ProxyEnable || string.IsNullOrWhiteSpace(settings.ProxyAddress) || settings.ProxyPort < 0)
            {
                // Null makes requests go direct; a port of 0 still passes the check above.
                WebRequest.DefaultWebProxy = null;
                return;
            }

            try
            {
                // An address that doesn't form a valid URI throws here; the catch only logs,
                // leaving the previous default proxy in place.
                var proxy = new WebProxy(settings.ProxyAddress, settings.ProxyPort);

                if (settings.ProxyAuthEnable &&
                    !string.IsNullOrWhiteSpace(settings.ProxyUser) &&
                    !string.IsNullOrWhiteSpace(settings.ProxyPassword))
                {
                    proxy.Credentials = new NetworkCredential(settings.ProxyUser, settings.ProxyPassword);
                }

                WebRequest.DefaultWebProxy = proxy;
            }
            catch (System.Exception ex)
            {
                Functions.TraceLog($"プロキシ設定失敗({ex.ToString()})");
            }

        }
    }
}

/*
 * Builds and copies storage account objects from an AccountTypes value. It also reads the
 * extra-data string those accounts keep, which holds Key=Value pairs separated by tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalmeLix
{
    public static class Account
    {
        /// <summary>
        /// Only AmazonS3 and MSAzure receive rootprifix; Box and LocalPC ignore it, and any other
        /// value yields null, so callers must check the result.
        /// </summary>
        public static IAccount CreateAccount(AccountTypes type, string rootprifix)
        {
            switch(type)
            {
                case AccountTypes.AmazonS3:
                    return new AmazonS3Account(rootprifix);

                case AccountTypes.MSAzure:
                    return new MSAzureAccount(rootprifix);

                case AccountTypes.Box:
                    return new BoxAccount();

                case AccountTypes.LocalPC:
                    return new LocalPCAccount();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Dispatches on src.Type to the matching copy constructor; an unrecognised type yields
        /// null.
        /// </summary>
        public static IAccount CopyAccount(IAccount src)
        {
            switch (src.Type)
            {
                case AccountTypes.AmazonS3:
                    return new AmazonS3Account(src);

                case AccountTypes.MSAzure:
                    return new MSAzureAccount(src);

                case AccountTypes.Box:
                    return new BoxAccount(src);

                case AccountTypes.LocalPC:
                    return new LocalPCAccount(src);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Example: "a=1\tb=2\tc=x=y" gives {a:1, b:2}, since c splits into three parts and is
        /// dropped. Null or empty input gives an empty dictionary, and a key given twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, string> ParseExtData(string extdata)
        {
            var dic = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(extdata))
            {
                var pairs = extdata.Split('\t');
                foreach (var s in pairs)
                {
                    var kv = s.Split('=');
                    if (kv.Count() == 2)
                    {
                        dic.Add(kv[0], kv[1]);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Splits like ParseExtData but returns the first pair whose key matches exactly
        /// (case-sensitive), so repeated keys do not throw. Returns null when the key is absent or
        /// extdata is null or empty.
        /// </summary>
        public static string GetExtDataItem(string extdata, string key)
        {
            if (!string.IsNullOrEmpty(extdata))
            {
                var pairs = extdata.Split(new[] { '\t' });
                foreach (var s in pairs)
                {
                    var kv = s.Split('=');
                    if (kv.Count() == 2 && kv[0] == key)
                    {
                        return kv[1];
                    }
                }
            }
            return null;
        }
    }
}

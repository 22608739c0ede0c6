/*
 * Opens a Facebook, Twitter or Reddit share page carrying an escaped link and text, copies a link
 * to the clipboard, or checks that a link is an absolute http or https address.
 */
using System;
using UnityEngine;

public class ShareManager
{
    // index order = the cards' shareButtons order
    public enum SocialMediaType
    {
        Facebook,
        Twitter,
        Reddit
    }

    public static void Share(SocialMediaType socialMediaType, string url, string comment)
    {
        // A null value becomes empty, and EscapeDataString percent-encodes reserved characters, so
        // e.g. "a b&c" becomes "a%20b%26c" and cannot split the query.
        string u = Uri.EscapeDataString(url ?? string.Empty);
        string c = Uri.EscapeDataString(comment ?? string.Empty);
        switch (socialMediaType)
        {
            case SocialMediaType.Facebook:
                Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=" + u + "&quote=" + c);
                break;
            case SocialMediaType.Twitter:
                Application.OpenURL("https://twitter.com/intent/tweet?url=" + u + "&text=" + c);
                break;
            case SocialMediaType.Reddit:
                Application.OpenURL("https://www.reddit.com/submit?url=" + u + "&title=" + c);
                break;
        }
    }

    public static void ShareClipboard(string url)
    {
        GUIUtility.systemCopyBuffer = url;
    }

    public static bool IsValidURL(string url)
    {
        Uri uri;
        return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}

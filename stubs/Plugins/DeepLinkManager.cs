// Stand-in for the ImaginationOverflow.UniversalDeepLinking plug-in's DeepLinkManager (the plug-in is not here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void LinkActivationHandler(LinkActivation s);

    public class DeepLinkManager
    {
        public static DeepLinkManager Instance { get; } = new DeepLinkManager();

        // The URIs received so far: those given on the command line (the OS hands a link to the program that way).
        static List<string> ReceivedUris()
        {
            var uris = new List<string>();
            foreach (var arg in Player.Arguments)
                if (arg.StartsWith("dranelix://", StringComparison.OrdinalIgnoreCase)) uris.Add(arg);
            return uris;
        }

        // A subscriber gets every URI received, also when it subscribes after start-up.
        public event LinkActivationHandler LinkActivated
        {
            add
            {
                foreach (var uri in ReceivedUris()) value(new LinkActivation(uri));
            }
            remove { } // links only come at start-up, so nothing is raised later
        }
    }

    public class LinkActivation
    {
        public string Uri { get; private set; }
        public LinkActivation(string uri) { Uri = uri; }
    }
}

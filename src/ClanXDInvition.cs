/*
 * Declares an empty popup view with a parameterless constructor.
 */
using SimpleJson;
using UnityEngine;

    public class ClanXDInvition:PopupView
    {
        public ClanXDInvition()
        {
        }
    }

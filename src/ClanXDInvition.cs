using SimpleJson;
using UnityEngine;
using UnityEngine.Assertions;

    /// <summary>
    /// Popup with no behaviour of its own beyond PopupView.
    /// </summary>
    public class ClanXDInvition:PopupView
    {
        public ClanXDInvition()
        {
        }
    }

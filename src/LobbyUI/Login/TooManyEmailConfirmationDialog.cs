/*
 * Shows a dialog that keeps a close callback; either button hides it and runs that callback, and
 * the support button first opens a web page. Show must run before Hide, which invokes the stored
 * callback.
 */
using System;
using UnityEngine;

namespace Login
{
    public class TooManyEmailConfirmationDialog : MonoBehaviour
    {
        Action _onClose;

        public void Show(Action onClose)
        {
            _onClose = onClose;
            gameObject.SetActive(true);
        }

        public void OnContactSupport()
        {
            Application.OpenURL("https://robocraftgame.com/support");
            Hide();
        }

        public void OnCancelClick()
        {
            Hide();
        }

        void Hide()
        {
            gameObject.SetActive(false);
            _onClose();
        }
    }
}

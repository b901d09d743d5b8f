/*
 * Creates a bubble signal on this object's transform in Start and, when clicked, dispatches the
 * login-button click signal through it.
 */
using Svelto.UI.Comms.SignalChain;
using UnityEngine;

namespace Login
{
	public class LoginButton : MonoBehaviour
    {
        private BubbleSignal<Login> _signal;

        private void Start()
        {
            _signal = new BubbleSignal<Login> (transform);
        }

        private void OnClick()
        {
            _signal.TargetedDispatch<string>(LoginSignals.OnClickLoginButton);
        }
    }
}

/*
 * Contract shared by the password, fingerprint and smart card controls that AuthCollect places on
 * the page: Next and timer events, input collection, and device state updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Torritix;

namespace Wave.Library.AuthCollect
{
    interface IAuthCollectUIElement
    {
        event EventHandler<ChangeNextButtonEventArgs> EnableNextButton;
        event EventHandler ResetTimeoutTimer;
        void ResetEvent();
        bool CollectInput(ref EHandlerType type, ref string input);
        void OnState(EHandlerType eHandlerType, EState eStateCode, EReason eReason);
    }
}

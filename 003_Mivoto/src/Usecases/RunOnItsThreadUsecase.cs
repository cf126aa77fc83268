/*
 * Given a control, returns an action that runs other actions on that control's thread.
 */
using System;
using System.Windows.Forms;

namespace Mivoto.Usecases
{
    public delegate Action<Action> RunOnItsThreadUsecase(Control form);
}

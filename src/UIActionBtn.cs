/*
 * Button that sets the UI manager's ray mode from its own input state before the usual button
 * handling.
 */
using UnityEngine;

[AddComponentMenu("EZ GUI/Controls/Action Button")]
public class UIActionBtn : UIButton
{
    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (deleted)
            return;

        if (!m_controlIsEnabled || IsHidden())
        {
            base.OnInput(ref ptr);
            return;
        }
		
		// Repeating buttons keep the ray constant while held (state ACTIVE) and inactive
		// otherwise; others request a momentary ray on the event that invokes them.
		if( repeat )
		{
			UIManager.instance.RayActive	=	controlState == CONTROL_STATE.ACTIVE ? UIManager.RAY_ACTIVE_STATE.Constant : UIManager.RAY_ACTIVE_STATE.Inactive;
		}
		else if( ptr.evt == whenToInvoke )
		{
			UIManager.instance.RayActive	=	UIManager.RAY_ACTIVE_STATE.Momentary;
		}
		
        base.OnInput(ref ptr);
    }
	
    /// <summary>
    /// Creates a new GameObject at pos with this component attached.
    /// </summary>
    public static UIActionBtn Create(string name, Vector3 pos)
    {
        GameObject go			= new GameObject(name);
        go.transform.position	= pos;
        return (UIActionBtn)go.AddComponent(typeof(UIActionBtn));
    }
	
    public static UIActionBtn Create(string name, Vector3 pos, Quaternion rotation)
    {
        GameObject go			= new GameObject(name);
        go.transform.position	= pos;
        go.transform.rotation	= rotation;
        return (UIActionBtn)go.AddComponent(typeof(UIActionBtn));
    }
}

/*
 * Values for telling apart the kinds of system switch a control handles.
 */
namespace PELRETEC.Controls {
    public enum SwitchTypeEnum : byte { Gp, Service, Scheduler, Registry, Pro }
}

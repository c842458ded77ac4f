/*
 * Triggers the actions when the Msg message arrives and, if MsgStop is set, stops them when
 * MsgStop arrives for the same unit. Both handlers are subscribed through the shared
 * MessageCenter. The stop handler is registered only after a trigger, and stopPending records that
 * actions are running, so deactivation can stop them.
 */
using Mivador;

namespace NorviLor
{
    public class PassiveSkillMsgMonitorBase : PassiveSkillMonitorBase
    {
        public string Msg;
        public string MsgStop;
        /// <summary>
        /// Set by OnMsg after a trigger when MsgStop is set, and cleared whenever the actions are
        /// stopped.
        /// </summary>
        private bool stopPending;

        /// <summary>
        /// Replaces the base OnActive without calling it, so activation alone does not run the
        /// actions.
        /// </summary>
        protected override void OnActive(SeldaVan.UnitController uc)
        {
            if (!string.IsNullOrEmpty(Msg))
            {
                Share<MessageCenter>.shared.Register(Msg, OnMsg);
            }
        }

        protected override void OnDeactive(SeldaVan.UnitController uc)
        {
            if (!string.IsNullOrEmpty(Msg))
            {
                Share<MessageCenter>.shared.UnRegister(Msg, OnMsg);
            }
            if (!string.IsNullOrEmpty(MsgStop))
            {
                Share<MessageCenter>.shared.UnRegister(MsgStop, OnMsgStop);
                if (stopPending)
                {
                    stopPending = false;
                    StopActions();
                }
            }

        }

        protected virtual void OnMsg(object w, object l)
        {
            TriggerActions();

            if (!string.IsNullOrEmpty(MsgStop))
            {
                Share<MessageCenter>.shared.UnRegister(MsgStop, OnMsgStop);
                Share<MessageCenter>.shared.Register(MsgStop, OnMsgStop);
                stopPending = true;
            }
        }

        void OnMsgStop(object w, object l)
        {
            try
            {
                // If w is not an int, the cast throws, the empty catch swallows it and the stop
                // still goes ahead; only an int naming a different unit is ignored.
                var unitInstanceId = (int) w;
                if (this._UC.UnitInstanceID != unitInstanceId)
                    return;
            }
            catch
            {
            }

            stopPending = false;
            StopActions();
        }
    }
}

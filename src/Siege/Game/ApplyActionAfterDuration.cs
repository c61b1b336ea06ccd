/*
 * Runs a callback once after a delay counted in lockstep frames. ScheduleAction registers a
 * handler with the simulation, and each frame takes 50 ms off the remaining time. On the frame
 * where the time reaches zero, the handler invokes the action and unregisters itself.
 */
using System;

namespace Dalvodor.Siege.Game
{
    public class ApplyActionAfterDuration : Lockstep.Simulation.ILockstepFrameHandler
    {
        protected GameSimulationContext context;
        //how long until the action should be applied
        private int millisecondsTillAction;

        private Action action;



        public ApplyActionAfterDuration()
        {

        }


        public static void ScheduleAction(GameSimulationContext context, int applyInMilliseconds, Action action)
        {
            var handler = new ApplyActionAfterDuration();
            handler.context = context;
            handler.action = action;
            handler.millisecondsTillAction = applyInMilliseconds;
            context.lockstepSimulation.AddFrameHandler(handler);
        }




        public void FrameBegin()
        {
            // Every frame is treated as 50 ms. A 120 ms delay goes 70, 20, -30, so the action
            // fires at the end of the third frame.
            millisecondsTillAction = millisecondsTillAction - 50;
        }

        public void FrameEnd()
        {
            if (millisecondsTillAction <= 0)
            {
                action();
                context.lockstepSimulation.RemoveFrameHandler(this);
            }
        }
    }
}

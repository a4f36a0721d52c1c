/*
 * Wraps one MwtInstanceImpl together with its child wrappers and its variables, so instances can
 * be held as a tree.
 */
using MWTWRAPPERLib;
using System.Collections.Generic;
namespace RenbeTo.Beltetix.CBus.Broker
{
    class MwtInstanceWrapper
    {
        private MwtInstanceImpl mwtInstanceImpl;

        private List<MwtInstanceWrapper> subInstances;

        private  List<MwtVariableImpl> variables;

        /// <summary>
        /// Both lists start empty, so callers can add to SubInstances and Variables at once; the
        /// getters hand out these same lists rather than copies.
        /// </summary>
        public MwtInstanceWrapper (MwtInstanceImpl mwtInstanceImpl)
        {
            this.mwtInstanceImpl = mwtInstanceImpl;
            this.variables       = new List<MwtVariableImpl>(); 
            this.subInstances    = new List<MwtInstanceWrapper>(); 
        }

        public MwtInstanceImpl MwtInstance 
        {
            get 
            {
                return this.mwtInstanceImpl;
            }

            set 
            {
                this.mwtInstanceImpl = value;
            }
        }

        public List<MwtInstanceWrapper> SubInstances
        {
            get 
            {
                return this.subInstances;
            }
            set 
            {
                this.subInstances = value;
            }
        }

        public List<MwtVariableImpl> Variables
        {
            get 
            {
                return this.variables;
            }
            // A setter replaces the whole list, and nothing stops it from being set to null.
            set 
            {
                this.variables = value;
            }
        }


    }
}

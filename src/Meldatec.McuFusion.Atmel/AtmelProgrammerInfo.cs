/*
 * Abstract base for Atmel programmer descriptions; it adds no members.
 */
namespace Meldatec.McuFusion.Atmel {
    using Meldatec.McuFusion.Common;

    public abstract class AtmelProgrammerInfo : ProgrammerInfo {
        protected AtmelProgrammerInfo() {
        }
    }
}

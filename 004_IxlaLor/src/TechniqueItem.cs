/*
 * Base for techniques bound to a line, each giving a code, a prompt text and the object types it
 * asks for; WbsManager.TechniquesProcess creates TechniqueFacadeFE for lines named "@TEC001".
 */
namespace IxlaLor
{
    public abstract class TechniqueItem
    {
        public MovItem Mov { get; set; }

        public virtual string Code() { return "TEC"; }
        public virtual string Request() { return ""; }
        public virtual string ObjectReq() { return ""; }
    }

    public class TechniqueFacadeFE : TechniqueItem
    {
        public override string Code() { return "TEC001"; }
        public override string Request() { return "Descrizione:"; }
        public override string ObjectReq() { return "POLYLINE,LWPOLYLINE"; }
    }

}

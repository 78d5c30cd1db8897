namespace InstantCore.Managers
{
    public partial class DradarixService
	{
    }
}

namespace UserManagement
{
    public partial class UserManagement
    {
    }
}

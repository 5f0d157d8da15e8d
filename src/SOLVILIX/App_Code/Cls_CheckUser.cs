using System.Data;

public class Cls_CheckUser
{
    /// <summary>
    /// The UserRights rows in which the user group holds the privilege column (e.g. addPrv) for the menu.
    /// </summary>
    public DataSet checkRights(int menuId, int userGroupId, string privilege)
    {
        return DataAccess.Fill("SELECT * FROM UserRights WHERE Menu_Id = @p0 AND UserGroup_Id = @p1 AND " + privilege + " = 1", menuId, userGroupId);
    }
}

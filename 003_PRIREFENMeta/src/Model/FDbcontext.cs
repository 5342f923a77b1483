/*
 * Groups one Logic<T> accessor per entity type on top of BaseDbContext. Each accessor is created
 * along with the context and, being readonly, is never replaced. The parameterless constructor
 * leaves the accessors exactly as created. The connection-string constructor first hands the
 * string to the base class, then copies that string and the base's _DatabaseType into every
 * accessor so all of them point at one database. Any accessor added here needs the same two
 * assignments in that constructor, or it keeps its defaults.
 */
using Fdb;

namespace Model;

public class FDbcontext : BaseDbContext
{
    /// <summary>
    /// Accessors are readonly fields created inline, so every context instance owns its own set;
    /// only their settings change, never the references.
    /// </summary>
    public readonly Logic<Sz_syncapp> Sz_syncapp = new Logic<Sz_syncapp>();

    public readonly Logic<Sz_accesslog> Sz_accesslog = new Logic<Sz_accesslog>();

    public readonly Logic<Org_depart> Org_depart = new Logic<Org_depart>();

    public readonly Logic<Sz_dic> Sz_dic = new Logic<Sz_dic>();

    public readonly Logic<Sz_dictype> Sz_dictype = new Logic<Sz_dictype>();

    public readonly Logic<Tbl_field> Tbl_field = new Logic<Tbl_field>();

    public readonly Logic<Fw_flow> Fw_flow = new Logic<Fw_flow>();

    public readonly Logic<Fw_flownode> Fw_flownode = new Logic<Fw_flownode>();

    public readonly Logic<Fw_flowcurrent> Fw_flowcurrent = new Logic<Fw_flowcurrent>();

    public readonly Logic<Fw_flowhistory> Fw_flowhistory = new Logic<Fw_flowhistory>();

    public readonly Logic<Rpt_report> Rpt_report = new Logic<Rpt_report>();

    public readonly Logic<Rpt_reportelement> Rpt_reportelement = new Logic<Rpt_reportelement>();

    public readonly Logic<Rpt_reportstructure> Rpt_reportstructure = new Logic<Rpt_reportstructure>();

    public readonly Logic<Org_resource> Org_resource = new Logic<Org_resource>();

    public readonly Logic<Org_role> Org_role = new Logic<Org_role>();

    public readonly Logic<Org_role_resource> Org_role_resource = new Logic<Org_role_resource>();

    public readonly Logic<Suggestion> Suggestion = new Logic<Suggestion>();

    public readonly Logic<Tbl_table> Tbl_table = new Logic<Tbl_table>();

    public readonly Logic<Org_user> Org_user = new Logic<Org_user>();

    public readonly Logic<Ot_Affix> Ot_Affix = new Logic<Ot_Affix>();

    public readonly Logic<Person> Person = new Logic<Person>();

    /// <summary>
    /// Sets no ConnectionString or DatabaseType on any accessor, so each keeps whatever
    /// Logic&lt;T&gt; starts with.
    /// </summary>
    public FDbcontext()
    {
    }

    /// <summary>
    /// The base constructor runs before this body, so _DatabaseType below already holds whatever
    /// the base set from connectionString.
    /// </summary>
    public FDbcontext(string connectionString) : base(connectionString)
    {
        // Each of the 21 accessors gets the same pair of assignments, listed in a different order
        // from the field declarations, so match them by name when adding one.
        Fw_flow.ConnectionString = connectionString;
        Fw_flow.DatabaseType = _DatabaseType;
        Fw_flownode.ConnectionString = connectionString;
        Fw_flownode.DatabaseType = _DatabaseType;
        Fw_flowcurrent.ConnectionString = connectionString;
        Fw_flowcurrent.DatabaseType = _DatabaseType;
        Fw_flowhistory.ConnectionString = connectionString;
        Fw_flowhistory.DatabaseType = _DatabaseType;
        Org_depart.ConnectionString = connectionString;
        Org_depart.DatabaseType = _DatabaseType;
        Org_resource.ConnectionString = connectionString;
        Org_resource.DatabaseType = _DatabaseType;
        Org_role.ConnectionString = connectionString;
        Org_role.DatabaseType = _DatabaseType;
        Org_role_resource.ConnectionString = connectionString;
        Org_role_resource.DatabaseType = _DatabaseType;
        Org_user.ConnectionString = connectionString;
        Org_user.DatabaseType = _DatabaseType;
        Rpt_report.ConnectionString = connectionString;
        Rpt_report.DatabaseType = _DatabaseType;
        Rpt_reportelement.ConnectionString = connectionString;
        Rpt_reportelement.DatabaseType = _DatabaseType;
        Rpt_reportstructure.ConnectionString = connectionString;
        Rpt_reportstructure.DatabaseType = _DatabaseType;
        Suggestion.ConnectionString = connectionString;
        Suggestion.DatabaseType = _DatabaseType;
        Sz_accesslog.ConnectionString = connectionString;
        Sz_accesslog.DatabaseType = _DatabaseType;
        Sz_dic.ConnectionString = connectionString;
        Sz_dic.DatabaseType = _DatabaseType;
        Sz_dictype.ConnectionString = connectionString;
        Sz_dictype.DatabaseType = _DatabaseType;
        Tbl_field.ConnectionString = connectionString;
        Tbl_field.DatabaseType = _DatabaseType;
        Tbl_table.ConnectionString = connectionString;
        Tbl_table.DatabaseType = _DatabaseType;
        Ot_Affix.ConnectionString = connectionString;
        Ot_Affix.DatabaseType = _DatabaseType;
        Person.ConnectionString = connectionString;
        Person.DatabaseType = _DatabaseType;
        Sz_syncapp.ConnectionString = connectionString;
        Sz_syncapp.DatabaseType = _DatabaseType;
    }
}

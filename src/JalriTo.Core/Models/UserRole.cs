/*
 * Declares three user roles, whose underlying values are 0, 1 and 2 in declared order.
 */
namespace JalriTo.Core.Models;

public enum UserRole
{
    Operador,
    Supervisor,
    Engenheiro
}

/*
 * Ids for the app's pages, numbered from 1 to 6.
 */
namespace myOrder.Models
{
    public enum CsPage
    {
        IdHabitacion = 1,
        IdOrder = 2,
        IdCamareras = 3,
        IdSupervision = 4,
        IdMechanism = 5,
        IdNovedad = 6,
    }
}

/*
 * Defines evaluation kinds with character-code values, and an interface for entities keyed by an
 * integer Id.
 */
using SQLite;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAROLIO.Jack.Mobile {
    public enum TipoEvaluacion {
        Modular = '1',
        Cuantitativo = '2',
        Periodos = '3',
        Competencias = '4'
    }

    public interface IEntity {
        int Id { get; set; }
    }
}

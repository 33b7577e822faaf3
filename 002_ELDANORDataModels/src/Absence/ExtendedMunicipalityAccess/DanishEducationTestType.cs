namespace ELDANOR.Data.Models.Absence.ExtendedMunicipalityAccess
{
    /// <summary>
    /// The names are the EvaluationForm texts of a "Modultest" lesson, with ' ' written as '_'.
    /// </summary>
    public enum DanishEducationTestType
    {
        /// <summary>
        /// Because member names are the texts, renaming a member changes which text it matches.
        /// </summary>
        Skriftlig,
        Mundtlig
    }
}

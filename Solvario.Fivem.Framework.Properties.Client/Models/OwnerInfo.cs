namespace Solvario.Fivem.Framework.Properties.Client.Models;

/// <summary>
/// Information about a property owner
/// </summary>
public class OwnerInfo
{
    /// <summary>
    /// Character ID of the property owner
    /// </summary>
    public int CharacterId { get; set; }
    
    /// <summary>
    /// Full name of the property owner
    /// </summary>
    public string? CharacterName { get; set; }
    
    /// <summary>
    /// Name of the property being owned
    /// </summary>
    public string? PropertyName { get; set; }
    
    /// <summary>
    /// ID of the character-property ownership record
    /// </summary>
    public int CharacterPropertyId { get; set; }
}

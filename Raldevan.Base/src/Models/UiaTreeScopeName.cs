/*
 * Nine scope names: six plain scopes from element to ancestors, then three that pair the element
 * with its children, descendants or ancestors.
 */
using System.Runtime.Serialization;

namespace Raldevan.Base.Models
{
    /// <summary>
    /// UIA tree scope names, serialized as the strings given in <see cref="EnumMemberAttribute"/>.
    /// </summary>
    public enum UiaTreeScopeName
    {
        /// <summary>
        /// The serialized value is fixed here, so renaming a member does not change its wire
        /// string.
        /// </summary>
        [EnumMember(Value = "element")]
        Element,
        [EnumMember(Value = "children")]
        Children,
        [EnumMember(Value = "descendants")]
        Descendants,
        [EnumMember(Value = "subtree")]
        Subtree,
        [EnumMember(Value = "parent")]
        Parent,
        [EnumMember(Value = "ancestors")]
        Ancestors,
        /// <summary>
        /// Compound names join their parts with an underscore, so ElementChildren serializes as
        /// element_children.
        /// </summary>
        [EnumMember(Value = "element_children")]
        ElementChildren,
        [EnumMember(Value = "element_descendants")]
        ElementDescendants,
        [EnumMember(Value = "element_ancestors")]
        ElementAncestors,
    }
}

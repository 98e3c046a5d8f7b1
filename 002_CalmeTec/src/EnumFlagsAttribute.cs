/*
 * Declares an empty PropertyAttribute subclass that marks fields but holds no data.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{

}

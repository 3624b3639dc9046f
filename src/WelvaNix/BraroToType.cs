/*
 * Tells whether a product is a model or an add-in.
 */
namespace WelvaNix;

public enum BraroToType
{
    Model,
    AddIn
}

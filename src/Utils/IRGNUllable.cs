/*
 * Untyped optional: a HasValue flag next to an object-typed Value.
 */
namespace Utils
{ 
    public interface IRGNullable
    {
        public bool HasValue { get;  }
        public object Value { get;  }
    }
}

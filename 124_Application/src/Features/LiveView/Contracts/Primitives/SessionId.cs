/*
 * Integer session id wrapper; records compare by Value and print only the number.
 */
namespace Application.Features.LiveView.Contracts.Primitives {
    public record SessionId {
        public int Value {get;}

        public SessionId(int value) {
            Value = value;
        }

        public override string ToString() => Value.ToString();
    }
}

// VeldevikSystemSupport.ts: support code compiled with every TypeScript script. The compiler's
// preprocessors rewrite `class X extends ClrType` to `extends _HostClass(ClrType)` and
// `value as Array<ClrType>` to `_ToClrArray(ClrType, value)`.

/**
 * A script class deriving from a .NET host type: the constructor creates the .NET object
 * (host.newObj) and keeps it in `super`; members the script class does not define are read from,
 * and written to, that object.
 */
function _HostClass(hostType: any): any {
    var global: any = (function (this: any) { return this; })();

    var hostClass: any = function (this: any) {
        var args = [hostType];
        for (var i = 0; i < arguments.length; i++) {
            args.push(arguments[i]);
        }
        // Host methods are not script functions (no apply): Reflect.apply calls them with the arguments.
        this.super = global.Reflect.apply(global.host.newObj, global.host, args);
    };

    hostClass.prototype = new Proxy({}, {
        get: function (target: any, name: any, receiver: any) {
            var clrObject = typeof name === "string" && name !== "super" ? receiver.super : undefined;
            return clrObject === undefined ? undefined : clrObject[name];
        },
        set: function (target: any, name: any, value: any, receiver: any) {
            var clrObject = receiver.super;
            if (typeof name === "string" && name !== "super" && clrObject !== undefined && clrObject[name] !== undefined) {
                clrObject[name] = value;
            } else {
                Object.defineProperty(receiver, name, { value: value, writable: true, enumerable: true, configurable: true });
            }
            return true;
        },
    });
    return hostClass;
}

/**
 * A .NET array of the host type holding the items of a script array.
 */
function _ToClrArray(hostType: any, items: any[]): any {
    var global: any = (function (this: any) { return this; })();
    var result = global.host.newArr(hostType, items.length);
    for (var i = 0; i < items.length; i++) {
        result.SetValue(items[i], i);
    }
    return result;
}

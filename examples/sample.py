# The sample the WinForms, MitaVo and MAUI examples take when started without arguments (as
# DemoExplorer's Run starts them): they set a breakpoint on line 9, in total().


def total(prices, rate):
    subtotal = sum(prices)
    tax = round(subtotal * rate, 2)
    result = subtotal + tax
    return result


items = {"pen": 1.5, "book": 12.0, "lamp": 30.0}
print("items:", ", ".join(items))
print("total:", total(list(items.values()), 0.2))

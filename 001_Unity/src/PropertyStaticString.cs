// The name of a simulation property, as some files call a StaticString that names one (the cost
// reduction property names of the foreign affairs, for instance): the same type under that name.
global using PropertyStaticString = Cyrotor.StaticString;

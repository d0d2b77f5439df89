-- Prosody for the tests: 127.0.0.1:5222, host localhost, plain login without TLS.
run_as_root = true
daemonize = false
interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
s2s_ports = {}
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"
modules_enabled = { "roster", "saslauth", "disco", "private", "ping", "posix" }
modules_disabled = { "s2s" }
log = { error = "*stderr" }
VirtualHost "localhost"

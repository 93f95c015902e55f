fx_version 'cerulean'
game 'gta5'

description 'Properties: buy, sell, enter and knock'

client_script 'client/Solvario.Fivem.Properties.Client.net.dll'
server_script 'server/Solvario.Fivem.Properties.Server.net.dll'

files {
    'client/*.dll'
}
